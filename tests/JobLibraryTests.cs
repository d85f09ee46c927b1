using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml;
using Aldator.Common.DataStorage;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.Stock.StockTake;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Xunit;
using StockRefresh = Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.OrderLinesSummary.Refresh;

namespace Aldator.Tests
{
    /// <summary>Rules of 004_AldatorConnectJobLibrary the jobs rest on (log-in and sync, the job worked and sent, the recorder, a job made on the handset).</summary>
    [Collection("Phone")]
    public class JobLibraryTests
    {
        private static string Command(XmlDocument aMessage)
        {
            XmlNode list = aMessage.SelectSingleNode("message/header/commandlist");
            return string.Join("|", list.ChildNodes.Cast<XmlNode>().Select(n => n.InnerText));
        }

        // Jobs the server sends (JOBS|RESET) are stored with their details and periods,
        // as the diary and the job list read them.
        [Fact]
        public void JobFromServerIsStored()
        {
            ServerReplies.SendJob(3001, "<result type=\"combobox\">Passed</result>");

            JobDetails details = JobDetails.GetJobDetails(3001);
            Assert.Equal("Annual boiler service", details.Title);
            Assert.Equal("ACM-3001", details.JobNumber);
            Assert.Equal("Service", details.JobType);
            JobDetailPeriod period = Assert.Single(details.JobPeriods);
            Assert.Equal(new DateTime(2024, 3, 5, 9, 0, 0), period.ScheduledDT);
            Assert.Equal("Passed", JobList.GetJobFromDatabase(3001).TemplateForm.FindTemplateControlOfGivenName("result").Value);
        }

        // A job's text fields filled in by the office come to the device with the job and stay
        // in it when the device saves the job.
        [Fact]
        public void TextFieldFromServerIsKept()
        {
            ServerReplies.SendJob(3002, "<workdone type=\"textbox\">Checked by office</workdone>");

            Job job = JobList.GetJobFromDatabase(3002);
            Assert.Equal("Checked by office", job.TemplateForm.FindTemplateControlOfGivenName("workdone").GetCurrentData());
            job.SaveJobToDatabase();
            Assert.Contains(">Checked by office</workdone>", JobList.GetJobXMLDataFromDatabase(3002));
        }

        // JOB|UPDATED replaces what the server changed (title, periods) in a job the device holds
        // and flags it as updated; JOB|UNASSIGNED takes the job off the device.
        [Fact]
        public void JobIsUpdatedAndUnassignedByServer()
        {
            ServerReplies.SendJob(3003, "<result type=\"combobox\">Passed</result>");
            ServerReplies.Process("JOB", "UPDATED", "3003", "<data><job><jobid>3003</jobid><jobtitle>Boiler service (moved)</jobtitle>"
                + "<periods><period><scheduleddt>2024-03-06T14:00:00</scheduleddt><duration>90</duration></period></periods></job></data>");

            JobDetails details = JobDetails.GetJobDetails(3003);
            Assert.Equal("Boiler service (moved)", details.Title);
            Assert.True(details.Updated);
            Assert.Equal(new DateTime(2024, 3, 6, 14, 0, 0), Assert.Single(details.JobPeriods).ScheduledDT);
            Assert.Equal("Passed", JobList.GetJobFromDatabase(3003).TemplateForm.FindTemplateControlOfGivenName("result").Value);

            ServerReplies.Process("JOB", "UNASSIGNED", "3003", "");
            Assert.False(JobList.JobExists(3003));
        }

        // The job form's "done": the finished job goes to the server as JOB|DONE with the job (and its
        // data) under <data>, followed by its JOBCOSTING|DONE, and leaves the device.
        [Fact]
        public void DoneJobIsSentAndRemoved()
        {
            ServerReplies.SendJob(3004, "<result type=\"combobox\">Passed</result>");
            var queue = new QueueReader();

            JobList.GetJobFromDatabase(3004).SetJobDone(new DateTime(2024, 3, 5, 10, 0, 0));

            List<XmlDocument> sent = queue.Messages().Where(m => !Command(m).StartsWith("ADMIN|ERRORREPORT")).ToList();
            Assert.Equal(new[] { "JOB|DONE|3004", "JOBCOSTING|DONE|3004" }, sent.Select(Command));
            XmlNode job = sent[0].SelectSingleNode("message/data/job");
            Assert.Equal("3004", job.SelectSingleNode("jobid").InnerText);
            Assert.Equal("Passed", job.SelectSingleNode("jobdata/result").InnerText);
            Assert.Equal("2024-03-05T10:00:00", job.SelectSingleNode("done/dt").InnerText);
            Assert.False(JobList.JobExists(3004));
        }

        private static TravelEvent At(TravelEvent aEvent, int aHour, int aMinute)
        {
            aEvent.DateTimeStamp = new DateTime(2024, 3, 5, aHour, aMinute, 0);
            return aEvent;
        }

        // JOBCOSTING|DONE: work runs from arrival to done and travel from starting to travel to
        // arrival (without travel events, from opening the job); a break counts against the span
        // it starts in (9.5 minutes here); minutes are rounded up.
        [Theory]
        [InlineData("travel", "", 90, 30)]
        [InlineData("travel", "work", 81, 30)]
        [InlineData("travel", "travelling", 90, 21)]
        [InlineData("opened", "work", 51, 0)]
        public void JobCostingCountsWorkAndTravel(string aEvents, string aBreak, int aWork, int aTravel)
        {
            var events = aEvents == "travel"
                ? new List<TravelEvent> { At(new TravelEvent.JobDone(), 11, 0), At(new TravelEvent.StartedTravelling(), 9, 0), At(new TravelEvent.Arrived(), 9, 30) }
                : new List<TravelEvent> { At(new TravelEvent.JobOpened(), 9, 0), At(new TravelEvent.JobDone(), 10, 0) };
            var breaks = new List<ExtraTravelEventItem>();
            if (aBreak != "")
            {
                int start = aBreak == "work" ? 10 : 9;
                breaks.Add(new ExtraTravelEventItem("Break", new DateTime(2024, 3, 5, start, 5, 0), ExtraTravelEventType.Start));
                breaks.Add(new ExtraTravelEventItem("Break", new DateTime(2024, 3, 5, start, 14, 30), ExtraTravelEventType.Stop));
            }
            var queue = new QueueReader();

            Job.SendJobCostingMessage(events, breaks, 3005);

            XmlDocument costing = queue.Messages().Single(m => Command(m) == "JOBCOSTING|DONE|3005");
            var units = costing.SelectNodes("message/data/jobcosts/jobcost").Cast<XmlNode>()
                .ToDictionary(c => c.SelectSingleNode("rate/analysisa").InnerText, c => c.SelectSingleNode("units").InnerText);
            Assert.Equal(aWork.ToString(), units["STD"]);
            Assert.Equal(aTravel.ToString(), units["TRA"]);
        }

        // JOB|TRAVELEVENT (a job's travel/arrive, the recorder): the event, its time and, when
        // given, the vehicle and mileage.
        [Theory]
        [InlineData("VAN1 ", 1234, "<travelevent><cradle in=\"Y\" /><event>Started Travelling</event><dt>2024-03-05T08:45:00</dt><vehicle>VAN1</vehicle><mileage>1234</mileage></travelevent>")]
        [InlineData(" ", 0, "<travelevent><cradle in=\"Y\" /><event>Started Travelling</event><dt>2024-03-05T08:45:00</dt></travelevent>")]
        public void TravelEventMessageCarriesTheEvent(string aVehicle, int aMileage, string aExpected)
        {
            var message = TravelEvent.StartedTravelling.CreateMessage(3006, new DateTime(2024, 3, 5, 8, 45, 0), aVehicle, aMileage, null);
            var doc = new XmlDocument();
            doc.LoadXml(message.SaveToXMLString());

            Assert.Equal("JOB|TRAVELEVENT|3006", Command(doc));
            Assert.Equal("<data>" + aExpected + "</data>", doc.SelectSingleNode("message/data").OuterXml);
        }

        // A job made on the handset gets a new id below -1 (no current job) and below all
        // ids handed out so far, and is known to the server as "TMP" and the number.
        [Fact]
        public void HandsetJobGetsTemporaryID()
        {
            int first = IDManager.CreateTempJobID();
            int second = IDManager.CreateTempJobID();
            Assert.True(first < -1 && second < first);
            Assert.Equal("TMP" + (-second), IDManager.GetJobIDForServer(second));
            Assert.Equal("1001", IDManager.GetJobIDForServer(1001));
        }

        // A stock refresh (or a new order's reply) tells every screen that listens for it, and a
        // screen that stops listening for the coming update leaves the others listening.
        [Fact]
        public void StockUpdatesReachEveryListeningScreen()
        {
            var told = new List<string>();
            EventHandler<StockRefresh.StockUpdatedArgs> first = (s, e) => told.Add("first");
            EventHandler<StockRefresh.StockUpdatedArgs> second = (s, e) => told.Add("second");
            StockRefresh.AddStockHasBeenUpdatedMethod(first, "first");
            StockRefresh.AddStockHasBeenUpdatedMethod(second, "second");
            StockRefresh.AddStockAboutToBeUpdatedMethod(first, "first");
            StockRefresh.AddStockAboutToBeUpdatedMethod(second, "second");
            try
            {
                StockRefresh.ProcessStockHasBeenUpdated(this, new List<int> { 3007 });
                StockRefresh.RemoveStockAboutToBeUpdatedMethod(first);
                StockRefresh.ProcessStockAboutToBeUpdated(this, new List<int> { 3008 });
                Assert.Equal(new[] { "first", "second", "second" }, told);
            }
            finally
            {
                StockRefresh.RemoveStockHasBeenUpdatedMethod(first);
                StockRefresh.RemoveStockHasBeenUpdatedMethod(second);
                StockRefresh.RemoveStockAboutToBeUpdatedMethod(second);
            }
        }

        // A stock-take line added on the handset and counted again is one row with the last count.
        [Fact]
        public void StockTakeItemSavedTwiceIsOneRow()
        {
            var item = new StockTakeItem();
            item.IdentityData.Code = "CASE3009";
            item.IdentityData.StockTakeID = "3009";
            item.MiscData.Mode = StockTakeMode.Count;
            item.QtyData.CountedQty = 1;
            item.SaveToDB();
            item.QtyData.CountedQty = 2;
            item.SaveToDB();

            var saved = new StockTakeItemList();
            saved.LoadFromDB("WHERE Code = 'CASE3009'");
            Assert.Equal(2f, Assert.Single(saved).QtyData.CountedQty);
        }

        // A customer control whose label position is "hidden" is not shown.
        [Fact]
        public void HiddenCustomerControlIsNotShown()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<customer><name>Customer</name><labelposition>hidden</labelposition></customer>");
            var customer = new TemplateCustomer(new TemplatePage(null));
            customer.LoadTemplateXML(doc.DocumentElement, AppStorage.GetAppStorageInstance());
            Assert.False(customer.Visible);
        }

        // A template query whose SQL compares with <, > or <> beside a control's <name> runs with
        // that control's value and fills the control fed by the query.
        [Theory]
        [InlineData("length(reasondesc) < 100 AND reasontype = '<kind>'")]
        [InlineData("length(reasondesc) > 0 AND reasontype = '<kind>'")]
        [InlineData("reasontype = '<kind>' AND '<kind>' <> ''")]
        public void TemplateQueryReadsControlNamesBesideComparisons(string aWhere)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<template><name>Query</name><pages><page><id>1</id><text>Query</text>"
                + "<query><name>reasonlist</name><sql>SELECT reasondesc FROM reasons WHERE " + SecurityElement.Escape(aWhere) + "</sql>"
                + "<runtime>trigger</runtime><triggercontrol>kind</triggercontrol><handheldrun>Y</handheldrun><dbtype>system</dbtype></query>"
                + "<textbox><name>kind</name><handheldedit>optional</handheldedit></textbox>"
                + "<combobox><name>reason</name><handheldedit>optional</handheldedit><sourcequery>reasonlist</sourcequery><sourceidfield>reasondesc</sourceidfield><sourcedisplayfield>reasondesc</sourcedisplayfield></combobox>"
                + "</page></pages></template>");
            var form = new TemplateForm(null, true, null);
            form.LoadXml(doc, AppStorage.GetAppStorageInstance(), false);

            Assert.True(form.PopulateTriggeredControls(form.FindTemplateControlOfGivenName("kind"), "Late", false, false, null));
        }
    }
}
