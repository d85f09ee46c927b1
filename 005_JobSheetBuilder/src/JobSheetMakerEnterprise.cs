/*
 * Renders the job-history, stock-used and stock-ordered sections of a job sheet as HTML strings
 * built from the job's XML data. Each public override collects the "item" elements under
 * data.JobData and returns an empty string when there are none. Otherwise it picks one of two
 * layouts according to m_extendedJobSheet.NewTable. The old layout builds one styled table with a
 * fixed header row and one row per item. The new layout emits a separate block per item, either
 * hand-built divs or a NewStyleTableMaker table. Field values are read from each item's children
 * by lower-cased local name and HTML-encoded before they reach the markup, and tag styles come
 * from m_inlineCSSManager for the given element location.
 */
using JobSheetBuilder.TemplateWrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace JobSheetBuilder
{
    /// <summary>
    /// Enterprise job sheet maker: the only members it overrides are the three list sections, and
    /// everything else comes from JobSheetMakerBase.
    /// </summary>
    public class JobSheetMakerEnterprise : JobSheetMakerBase
    {
        /// <summary>
        /// Both arguments are passed straight to the base constructor, and the methods below read
        /// them back through m_extendedJobSheet and m_inlineCSSManager.
        /// </summary>
        public JobSheetMakerEnterprise(ExtendedJobSheet extendedJobSheet, InlineCSSManager inlineCSSManager)
            : base(extendedJobSheet, inlineCSSManager)
        {
        }
        /// <summary>
        /// Returns the job-history section, or an empty string when the job data holds no items.
        /// </summary>
        public override string GetJobHistoryValue(MatchedTemplateData data, ElementLocation elementLocation)
        {
            // Descendants matches elements named exactly "item", with no namespace, at any depth.
            // Items nested inside other items are therefore listed too, in document order.
            List<XElement> items = (from job in data.JobData.Descendants("item")
                                    select job).ToList();

            // With no items the whole section is omitted, so no heading and no empty table are
            // written.
            if (items.Count == 0)
                return "";


            // NewTable chooses the layout, and both paths receive the same item list.
            if (m_extendedJobSheet.NewTable)
            {
                return GetJobHistoryValueNewStyle(items, elementLocation);
            }
            else
            {
                return GetJobHistoryValueOldStyle(items, elementLocation);
            }
        }

        
        /// <summary>
        /// Same item selection and empty-input rule as GetJobHistoryValue, applied to the stock
        /// used on the job.
        /// </summary>
        public override string GetStockUsedValue(MatchedTemplateData data, ElementLocation elementLocation)
        {
            List<XElement> items = (from job in data.JobData.Descendants("item")
                                    select job).ToList();

            if (items.Count == 0)
                return "";


            if (m_extendedJobSheet.NewTable)
            {
                return GetStockUsedNewStyleValue(items, elementLocation);
            }
            else
            {
                return GetStockUsedOldStyleValue(items, elementLocation);
            }
        }

        /// <summary>
        /// Writes a heading and a table whose header row comes from GetJobHistoryHeader and whose
        /// body rows come from the base class's GetJobHistoryData. The heading, the table and the
        /// header cells all take inline styles for the same elementLocation.
        /// </summary>
        private string GetJobHistoryValueOldStyle(List<XElement> items, ElementLocation elementLocation)
        {
            var sb = new StringBuilder();
            sb.Append("<h2 " + m_inlineCSSManager.GetStyle("h2", "", elementLocation) + ">Previous work for this job</h2>");
            sb.Append("<table " + m_inlineCSSManager.GetStyle("table", "", elementLocation) + ">");

            sb.Append(GetJobHistoryHeader(elementLocation));
            // The cells written here have to line up with the four columns of GetJobHistoryHeader.
            sb.Append(GetJobHistoryData(items, elementLocation));

            sb.Append("</table>");
            return sb.ToString();
        }
        
        /// <summary>
        /// Concatenates one div block per item. index starts at -1 and is incremented before use,
        /// so the first item gets 0, which the row builder displays as 1.
        /// </summary>
        private string GetJobHistoryValueNewStyle(List<XElement> items, ElementLocation elementLocation)
        {
            StringBuilder builder = new StringBuilder();
            int index = -1;
            foreach (XElement item in items)
            {
                index++;
                builder.Append(GetJobHistoryRowNewStyle(item, index, elementLocation));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Builds one bordered block for a single item: a bold numbered heading with the job type,
        /// followed by three floated panels for Date, Assigned and Outcome.
        /// </summary>
        private string GetJobHistoryRowNewStyle(XElement item, int index, ElementLocation elementLocation)
        {
            StringBuilder builder = new StringBuilder();
            string iteration = null, date = null, assigned = null, jobType = null, outcome = null;

            // Fills the five locals from the item's children through the base-class reader, and
            // any field it does not find stays null.
            GetJobHistoryValuesFromXML(item.Elements(), ref iteration, ref date, ref assigned, ref jobType, ref outcome);

            //build row content
            string textSize = m_extendedJobSheet.Textsize;
            builder.Append("<div style=\"border-bottom: solid #aaa 1px; overflow: hidden; width:95%;\" >");
            // Textsize is inserted raw into the style attribute and followed by a semicolon. It
            // must therefore be a complete CSS declaration such as a font-size rule, not a bare
            // number.
            builder.Append("<div style=\"" + m_extendedJobSheet.Textsize + ";  display:block; padding: 2px; margin: 2px; background-color:#FFFFFF; overflow: hidden; width:95%;\" >");

            // The heading is the 1-based position plus the encoded job type. For example, index 2
            // with jobType "Repair" gives "3 Repair", and a null job type leaves just "3 ".
            string headerString = (index + 1).ToString() + " " + HtmlText(jobType);
            if (headerString != "")
            {
                builder.Append("<div style=\"" + textSize + ";\" >");
                builder.Append("<b>");
                builder.Append(headerString);
                builder.Append("</b></div>");
            }

            // Each panel floats left with its label in an h2 sized by Textsize. This makes the
            // three panels sit side by side inside the overflow-hidden wrapper, which grows to
            // contain them.
            builder.Append("<div style=\"" + textSize + "; font-family: Verdana; padding: 5px; display:inline; float:left;\"><h2 style=\"" + m_extendedJobSheet.Textsize + ";\" >");
            builder.Append("Date");
            builder.Append("</h2>");
            builder.Append(HtmlText(date));
            builder.Append("</div>");

            builder.Append("<div style=\"" + textSize + "; font-family: Verdana; padding: 5px; display:inline; float:left;\"><h2 style=\"" + m_extendedJobSheet.Textsize + ";\" >");
            builder.Append("Assigned");
            builder.Append("</h2>");
            builder.Append(HtmlText(assigned));
            builder.Append("</div>");

            builder.Append("<div style=\"" + textSize + "; font-family: Verdana; padding: 5px; display:inline; float:left;\"><h2 style=\"" + m_extendedJobSheet.Textsize + ";\" >");
            builder.Append("Outcome");
            builder.Append("</h2>");
            builder.Append(HtmlText(outcome));
            builder.Append("</div>");

            // Closes the inner and outer divs opened at the top of the row.
            builder.Append("</div></div>");
            return builder.ToString();
        }

        /// <summary>
        /// Encodes characters such as &lt;, &gt; and &amp; so that XML text is shown as text rather
        /// than read as markup. WebUtility.HtmlEncode returns null for null, and
        /// StringBuilder.Append and string concatenation treat that as empty.
        /// </summary>
        private static string HtmlText(string value)
        {
            return WebUtility.HtmlEncode(value);
        }

        /// <summary>
        /// Writes the "Used Stock" heading and a six-column table. The header order Used, By, Code,
        /// Description, UOM, Qty must match the cell order written by GetStockUsedData.
        /// </summary>
        private string GetStockUsedOldStyleValue(List<XElement> items, ElementLocation elementLocation)
        {
            var sb = new StringBuilder();
            sb.Append("<h2 " + m_inlineCSSManager.GetStyle("h2", "", elementLocation) + ">Used Stock</h2>");
            sb.Append("<table " + m_inlineCSSManager.GetStyle("table", "", elementLocation) + ">");

            sb.Append(GetStockUsedHeader(elementLocation));
            sb.Append(GetStockUsedData(items, elementLocation));

            sb.Append("</table>");
            return sb.ToString();
        }

        /// <summary>
        /// Header row for the old stock-used table; every cell gets the th style for
        /// elementLocation.
        /// </summary>
        private string GetStockUsedHeader(ElementLocation elementLocation)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<tr>");
            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            builder.Append("Used");
            builder.Append("</th>");
            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            builder.Append("By");
            builder.Append("</th>");
            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            builder.Append("Code");
            builder.Append("</th>");
            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            builder.Append("Description");
            builder.Append("</th>");
            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            builder.Append("UOM");
            builder.Append("</th>");
            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            builder.Append("Qty");
            builder.Append("</th>");
            builder.Append("</tr>");
            return builder.ToString();
        }

        /// <summary>
        /// Writes one row per item, with cells in the same order as GetStockUsedHeader. The values
        /// are already encoded by ReadStockUsedDataFromXML, so they are appended as they stand, and
        /// a missing field gives an empty cell.
        /// </summary>
        private string GetStockUsedData(List<XElement> items, ElementLocation elementLocation)
        {
            StringBuilder builder = new StringBuilder();
            foreach (XElement item in items)
            {

                // The locals are reset to null for every item, so one item's values never carry
                // over into the next row.
                string used = null, by = null, code = null, description = null, uom = null, qty = null;
                ReadStockUsedDataFromXML(item.Elements(), ref used, ref by, ref code, ref description, ref uom, ref qty);

                builder.Append("<tr>");
                builder.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                builder.Append(used);
                builder.Append("</td>");
                builder.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                builder.Append(by);
                builder.Append("</td>");
                builder.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                builder.Append(code);
                builder.Append("</td>");
                builder.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                builder.Append(description);
                builder.Append("</td>");
                builder.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                builder.Append(uom);
                builder.Append("</td>");
                builder.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                builder.Append(qty);
                builder.Append("</td>");
                builder.Append("</tr>");
            }
            return builder.ToString();
        }


        /// <summary>
        /// Scans each child once and assigns by lower-cased local name, so "Qty", "QTY" and "qty."
        /// all fill qty. Children with other names are ignored, and when a name repeats, the last
        /// occurrence wins. Callers pass their locals by ref and read them afterwards.
        /// </summary>
        private void ReadStockUsedDataFromXML(IEnumerable<XElement> childElements, ref string used, ref string by, ref string code, ref string description, ref string uom, ref string qty)
        {
            foreach (XElement childItem in childElements)
            {
                string childName = childItem.Name.LocalName.ToLower();
                switch (childName)
                {
                    case "used":
                        // Only the used date goes through the base class's FormatJobHistoryDate
                        // before encoding; the other fields are encoded unchanged.
                        used = HtmlText(FormatJobHistoryDate(childItem.Value));
                        break;

                    case "by":
                        by = HtmlText(childItem.Value);
                        break;

                    case "code":
                        code = HtmlText(childItem.Value);
                        break;

                    case "description":
                        description = HtmlText(childItem.Value);
                        break;

                    case "uom":
                        uom = HtmlText(childItem.Value);
                        break;

                    case "qty":
                    // The spelling with a trailing dot is accepted as well as the plain one.
                    case "qty.":
                        qty = HtmlText(childItem.Value);
                        break;
                }
            }
        }


        /// <summary>
        /// Emits one NewStyleTableMaker block per item. Code and description become the block's
        /// title rather than fields, so only Used, By, UOM and Qty appear as labelled values. With
        /// both code and description missing, the title is a single space.
        /// </summary>
        private string GetStockUsedNewStyleValue(List<XElement> items, ElementLocation elementLocation)
        {
            StringBuilder builder = new StringBuilder();

            foreach (XElement item in items)
            {
                string used = null, by = null, code = null, description = null, uom = null, qty = null;
                ReadStockUsedDataFromXML(item.Elements(), ref used, ref by, ref code, ref description, ref uom, ref qty);

                NewStyleTableValueList tableFields = new NewStyleTableValueList();
                tableFields.AddField("Used", used);
                tableFields.AddField("By", by);
                tableFields.AddField("UOM", uom);
                tableFields.AddField("Qty", qty);

                NewStyleTableMaker newStyleTableMaker = new NewStyleTableMaker(code + " " + description, tableFields, m_extendedJobSheet, m_inlineCSSManager);
                // GetValue is called with an empty string, and each item's markup is appended in
                // item order.
                builder.Append(newStyleTableMaker.GetValue(""));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Same selection, empty-input rule and layout switch as the other two sections, applied to
        /// stock ordered for the job.
        /// </summary>
        public override string GetStockOrderedValue(MatchedTemplateData data, ElementLocation elementLocation)
        {
            List<XElement> items = (from job in data.JobData.Descendants("item")
                                    select job).ToList();

            if (items.Count == 0)
                return "";

            if (m_extendedJobSheet.NewTable)
            {
                return GetNewStyleStockOrderedValue(items, elementLocation);
            }
            else
            {
                return GetOldStyleStockOrderedValue(items, elementLocation);
            }
        }

        /// <summary>
        /// Writes the "Ordered Stock" heading and an eight-column table, built the same way as the
        /// old stock-used table.
        /// </summary>
        private string GetOldStyleStockOrderedValue(List<XElement> items, ElementLocation elementLocation)
        {
            var sb = new StringBuilder();
            sb.Append("<h2 " + m_inlineCSSManager.GetStyle("h2", "", elementLocation) + ">Ordered Stock</h2>");
            sb.Append("<table " + m_inlineCSSManager.GetStyle("table", "", elementLocation) + ">");

            sb.Append(GetStockOrderedHeader(elementLocation));
            sb.Append(GetStockOrderedData(items, elementLocation));

            sb.Append("</table>");
            return sb.ToString();
        }

        /// <summary>
        /// Writes eight cells per row, in the order of GetStockOrderedHeader: ordered date, order
        /// number, code, description, UOM, then the ordered, cancelled and collected counts.
        /// </summary>
        private string GetStockOrderedData(List<XElement> items, ElementLocation elementLocation)
        {
            StringBuilder builder = new StringBuilder();
            foreach (XElement item in items)
            {

                // The locals are reset for each item so that a value missing from one item stays
                // empty instead of repeating the previous row's value.
                string ordered = null, orderno = null, code = null, description = null, uom = null, ord = null, can = null, col = null;
                IEnumerable<XElement> elements = item.Elements();
                ReadStockOrderedDataFromXML(elements, ref ordered, ref orderno, ref code, ref description, ref uom, ref ord, ref can, ref col);

                builder.Append("<tr>");
                builder.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                builder.Append(ordered);
                builder.Append("</td>");
                builder.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                builder.Append(orderno);
                builder.Append("</td>");
                builder.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                builder.Append(code);
                builder.Append("</td>");
                builder.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                builder.Append(description);
                builder.Append("</td>");
                builder.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                builder.Append(uom);
                builder.Append("</td>");
                builder.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                builder.Append(ord);
                builder.Append("</td>");
                builder.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                builder.Append(can);
                builder.Append("</td>");
                builder.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                builder.Append(col);
                builder.Append("</td>");
                builder.Append("</tr>");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Uses the same matching rules as ReadStockUsedDataFromXML: lower-cased local names, the
        /// last duplicate wins, and unknown names are ignored. ord, can and col also accept a
        /// trailing dot.
        /// </summary>
        private void ReadStockOrderedDataFromXML(IEnumerable<XElement> childElements, ref string ordered, ref string orderno, ref string code, ref string description, ref string uom, ref string ord, ref string can, ref string col)
        {
            foreach (XElement childItem in childElements)
            {
                string childName = childItem.Name.LocalName.ToLower();
                switch (childName)
                {
                    case "ordered":
                        // The ordered date is formatted by FormatJobHistoryDate first and then
                        // encoded, like the used date in the stock-used reader.
                        ordered = HtmlText(FormatJobHistoryDate(childItem.Value));
                        break;

                    case "orderno":
                        orderno = HtmlText(childItem.Value);
                        break;

                    case "code":
                        code = HtmlText(childItem.Value);
                        break;

                    case "description":
                        description = HtmlText(childItem.Value);
                        break;

                    case "uom":
                        uom = HtmlText(childItem.Value);
                        break;

                    case "ord":
                    case "ord.":
                        ord = HtmlText(childItem.Value);
                        break;

                    case "can":
                    case "can.":
                        can = HtmlText(childItem.Value);
                        break;

                    case "col":
                    case "col.":
                        col = HtmlText(childItem.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Eight header cells; any change to this order has to be mirrored in GetStockOrderedData,
        /// or the columns will no longer match their labels.
        /// </summary>
        private string GetStockOrderedHeader(ElementLocation elementLocation)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<tr>");
            
            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            builder.Append("Ordered");
            builder.Append("</th>");

            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            builder.Append("Order No.");
            builder.Append("</th>");

            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            builder.Append("Code");
            builder.Append("</th>");

            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            builder.Append("Description");
            builder.Append("</th>");

            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            builder.Append("UOM");
            builder.Append("</th>");

            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            // The short XML fields ord, can and col are shown under these fuller labels.
            builder.Append("No. Ordered");
            builder.Append("</th>");

            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            builder.Append("No. Cancelled");
            builder.Append("</th>");

            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            builder.Append("No. Collected");
            builder.Append("</th>");

            builder.Append("</tr>");
            return builder.ToString();
        }
        
        /// <summary>
        /// Works like GetStockUsedNewStyleValue: code and description form the title and the other
        /// six values become labelled fields. Here the count labels keep the short forms Ord., Can.
        /// and Col. instead of the old table's headings.
        /// </summary>
        private string GetNewStyleStockOrderedValue(List<XElement> items, ElementLocation elementLocation)
        {
            StringBuilder builder = new StringBuilder();

            foreach (XElement item in items)
            {
                string ordered = null, orderno = null, code = null, description = null, uom = null, ord = null, can = null, col = null;
                IEnumerable<XElement> elements = item.Elements();
                ReadStockOrderedDataFromXML(elements, ref ordered, ref orderno, ref code, ref description, ref uom, ref ord, ref can, ref col);

                NewStyleTableValueList tableFields = new NewStyleTableValueList();
                tableFields.AddField("Ordered", ordered);
                tableFields.AddField("OrderNo", orderno);
                tableFields.AddField("UOM", uom);
                tableFields.AddField("Ord.", ord);
                tableFields.AddField("Can.", can);
                tableFields.AddField("Col.", col);

                NewStyleTableMaker newStyleTableMaker = new NewStyleTableMaker(code + " " + description, tableFields, m_extendedJobSheet, m_inlineCSSManager);
                builder.Append(newStyleTableMaker.GetValue(""));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Builds the four header cells of the old job-history table. The body rows come from the
        /// base class's GetJobHistoryData, which has to write matching cells.
        /// </summary>
        private string GetJobHistoryHeader(ElementLocation elementLocation)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<tr>");
            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            builder.Append("Iteration");
            builder.Append("</th>");
            
            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            builder.Append("Visit(s)");
            builder.Append("</th>");
            
            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            builder.Append("Job Type");
            builder.Append("</th>");
            
            builder.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            builder.Append("Outcome");
            builder.Append("</th>");
            
            builder.Append("</tr>");
            return builder.ToString();
        }
    }
}
