using System.Xml.Linq;
using JobSheetBuilder;
using JobSheetBuilder.TemplateWrapper;
using Xunit;

namespace Aldator.Tests
{
    /// <summary>Rules of 005_JobSheetBuilder: the job sheet HTML (the job form's "Job Sheet" tab).</summary>
    public class JobSheetBuilderTests
    {
        private const string JOB = "<job><jobid>1001</jobid><template>Service</template><jobtitle>Annual boiler service</jobtitle>"
            + "<periods><period><scheduleddt>2024-03-05T09:00:00</scheduleddt><duration>60</duration></period></periods>"
            + "<jobdata><workdone type=\"textbox\">Valve and seal\nreplaced</workdone><result type=\"combobox\">Passed</result>"
            + "<meter type=\"textbox\">1234</meter><notshown type=\"textbox\">internal</notshown>"
            + "<customer type=\"customer\"><surname>Smith</surname><street>12 Park Road</street></customer></jobdata></job>";

        // Built as the app's JobSheetWrapper builds it: one wrapper item per template control,
        // with its page, job sheet visibility, label and order.
        private static string CreateJobSheet(string aExtendedJobSheet, string aJob = JOB)
        {
            XElement job = XElement.Parse(aJob);
            var items = new TemplateWrapperItemList();
            items.PageNames = new System.Collections.Generic.List<string> { "Service" };
            items.Add(new TemplateWrapperItem("textbox", "workdone", "Service", "fullwidth", "Work done", 2, null, null, null, null, null) { TemplateText = "" });
            items.Add(new TemplateWrapperItem("combobox", "result", "Service", "normal", "Result", 1, null, null, null, null, null) { TemplateText = "" });
            items.Add(new TemplateWrapperItem("textbox", "meter", "Service", "header", "Meter reading", 3, null, null, null, null, null) { TemplateText = "" });
            items.Add(new TemplateWrapperItem("textbox", "notshown", "Service", "jsnone", "Internal", 4, null, null, null, null, null) { TemplateText = "" });
            items.Add(new TemplateWrapperItem("customer", "customer", "Service", "normal", "Customer", 0, null, null, null, null, null) { TemplateText = "" });
            var extended = new ExtendedJobSheet();
            extended.LoadXML(XElement.Parse(aExtendedJobSheet));
            var input = new JobSheetMakerInput(job, items, "Service", "Service visit", "ACM-1001", 0, null, 0);
            var maker = new JobSheetMaker(extended, "1 Office Street", job.Element("jobdata").Element("customer"),
                new JobSheetMakerInputList { input }, CallingSystem.EnterpriseMobile);
            return maker.CreateJobSheet();
        }

        // The sheet is one HTML document: company address, customer, date of work, then the job's
        // filled-in controls in sheet order with their labels; a control marked jsnone is left off.
        [Fact]
        public void JobSheetShowsTheFilledInJob()
        {
            string html = CreateJobSheet("<extendedjs/>");

            Assert.StartsWith("<!DOCTYPE HTML", html);
            Assert.EndsWith("</body></html>", html);
            Assert.Contains("1 Office Street", html);
            Assert.Contains("Smith", html);
            Assert.Contains("12 Park Road", html);
            Assert.Contains("05/03/2024", html);
            Assert.Contains("Meter reading", html);
            Assert.Contains("1234", html);
            Assert.Contains("Valve and seal<br>replaced", html);
            Assert.True(html.IndexOf("Passed") < html.IndexOf("Valve and seal"), "normal (order 1) before fullwidth (order 2)");
            Assert.DoesNotContain("internal", html);
            Assert.DoesNotContain("Internal", html);
        }

        // Markup typed into a control shows on the sheet as the text typed, line breaks kept.
        [Fact]
        public void TypedMarkupShowsAsText()
        {
            string html = CreateJobSheet("<extendedjs/>", JOB.Replace("Valve and seal", "&lt;b&gt;Valve&lt;/b&gt; &amp; seal").Replace(">Passed<", ">&lt;i&gt;Passed&lt;/i&gt;<"));

            Assert.Contains("&lt;b&gt;Valve&lt;/b&gt; &amp; seal<br>replaced", html);
            Assert.Contains("&lt;i&gt;Passed&lt;/i&gt;", html);
        }

        // With page sections on, each template page is one block headed by its name, holding a
        // label/value row per control.
        [Fact]
        public void JobSheetGroupsControlsByPage()
        {
            string html = CreateJobSheet("<extendedjs><displaypagesections>Y</displaypagesections></extendedjs>");

            Assert.Contains("<h2>Service</h2>", html);
            Assert.Contains("<b>Result</b></td>", html);
            Assert.Contains(">Passed</td >", html);
            Assert.Contains("<b>Meter reading</b></td>", html);
        }

        // A multi-line text keeps its line break on a sheet with page sections too.
        [Fact]
        public void PageSectionsKeepLineBreaks()
        {
            string html = CreateJobSheet("<extendedjs><displaypagesections>Y</displaypagesections></extendedjs>");

            Assert.DoesNotContain("&lt;br&gt;", html);
            Assert.Contains("Valve and seal<br>replaced", html);
        }

        // A barcode list where the first scan has a photo and a time and a later one has
        // neither: the sheet is still made, listing both scans, in the new and the classic table.
        [Theory]
        [InlineData("<extendedjs><newtable>Y</newtable></extendedjs>")]
        [InlineData("<extendedjs/>")]
        public void BarcodeListWithoutPhotoOnALaterScanIsShown(string aExtendedJobSheet)
        {
            XElement job = XElement.Parse(JOB);
            job.Element("jobdata").Add(new XElement("scans", new XAttribute("type", "barcodelist"), "2"));
            var items = new TemplateWrapperItemList();
            items.PageNames = new System.Collections.Generic.List<string> { "Service" };
            items.Add(new TemplateWrapperItem("barcodelist", "scans", "Service", "fullwidth", "Scans", 1, null, null, null, null, null) { TemplateText = "" });
            var scans = new BarcodeListViewWrapper { ControlName = "scans", DisplayText = "Scans" };
            scans.Barcodes.Add(new BarcodeItem { Barcode = "5012345678900", Attachment = new byte[] { 1, 2, 3 }, DT = new System.DateTime(2024, 3, 5, 9, 30, 0) });
            scans.Barcodes.Add(new BarcodeItem { Barcode = "5098765432109" });
            items.BarcodeData = new System.Collections.Generic.List<BarcodeListViewWrapper> { scans };
            var extended = new ExtendedJobSheet();
            extended.LoadXML(XElement.Parse(aExtendedJobSheet));
            var input = new JobSheetMakerInput(job, items, "Service", "Service visit", "ACM-1001", 0, null, 0);
            string html = new JobSheetMaker(extended, "1 Office Street", job.Element("jobdata").Element("customer"),
                new JobSheetMakerInputList { input }, CallingSystem.EnterpriseMobile).CreateJobSheet();

            Assert.Contains("5012345678900", html);
            Assert.Contains("5098765432109", html);
        }
    }
}
