using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Aldator.Tests.Jobs
{
    /// <summary>
    /// Jobs on the device from the home screen: the diary day, week
    /// and escalation views list the jobs the server sent and open them, the handheld jobs screen,
    /// managing the diary (time booked and deleted, a job scheduled), a job and an activity made
    /// on the handset.
    /// </summary>
    public class DiaryTests : IClassFixture<DeviceFixture>
    {
        // The day view starts at 08:00 (StartOfDay) and gives an hour a quarter of the 1280 px screen.
        private const int PIXELS_AN_HOUR = 320;
        private readonly DeviceFixture m_device;

        public DiaryTests(DeviceFixture aDevice)
        {
            m_device = aDevice;
            m_device.Phone.Home();
        }

        /// <summary>The day view shows today's open jobs of the server's store as time blocks; tapping one opens it.</summary>
        [Fact]
        public void DiaryDayListsTheJobsSentAndOpensOne()
        {
            string screen = OpenDiary();
            List<XElement> jobs = OpenJobs().Where(j => Start(j).Date == DateTime.Today).ToList();
            Assert.NotEmpty(jobs);
            foreach (XElement job in jobs)
            {
                Assert.Contains(Block(job), screen);
            }

            string block = Regex.Match(screen, "DiaryTextView '(" + Regex.Escape(Block(jobs[0])) + "[^']*)'").Groups[1].Value;
            m_device.Phone.Send("tap " + block);
            screen = WaitForJobScreen(m_device.Phone);
            Assert.Equal("TabbedWebViewer", PhoneSession.Activity(screen));
        }

        /// <summary>The week view from the day view shows the week's days; tapping a day opens that day.</summary>
        [Fact]
        public void DiaryWeekOpensADay()
        {
            OpenDiary();
            string screen = m_device.Phone.Send("menu Week view");
            Assert.Equal("DiaryWeekActivity", PhoneSession.Activity(screen));
            Assert.Contains("DiaryTextView", screen);

            screen = m_device.Phone.Send("tap " + DateTime.Today.ToString("ddd d"));
            Assert.Equal("DiaryDayActivity", PhoneSession.Activity(screen));
            Assert.Contains("title: TextView '" + DateTime.Today.ToString("ddd d MMM") + "'", screen);
        }

        /// <summary>The escalation list holds every open job the server sent; picking one opens it.</summary>
        [Fact]
        public void EscalationListListsTheJobsAndOpensOne()
        {
            OpenDiary();
            string screen = m_device.Phone.Send("menu Escalation list");
            Assert.Equal("JobsEscalation", PhoneSession.Activity(screen));
            foreach (XElement job in OpenJobs().Where(j => (string)j.Element("foreignref") != null))
            {
                Assert.Contains(" | " + (string)job.Element("foreignref") + " | " + (string)job.Element("displayjobtype") + " | ", screen);
            }

            m_device.Phone.Send("pick List 0");
            screen = WaitForJobScreen(m_device.Phone);
            Assert.Equal("TabbedWebViewer", PhoneSession.Activity(screen));
        }

        /// <summary>
        /// With UseHandheldJobsScreen the Jobs panel opens one panel per
        /// handheld template; its Jobs panel opens the week diary (InitialJobListView 5); a template's
        /// panel makes a job and, with OnJobCompleteGotToHandheldJobsScreen, the screen stays beneath it.
        /// </summary>
        [Fact]
        public void HandheldJobsScreenMakesAJobAndOpensTheDiary()
        {
            using (var server = new ServerProcess(sample => UseHandheldJobsScreen(Path.Combine(sample, "company.xml"))))
            using (var phone = new PhoneSession(server))
            {
                string screen = phone.SetUpAndLogIn(DeviceFixture.USER_ID);
                screen = phone.Send("tap " + PhoneSession.Panel(screen, "Jobs"));
                Assert.Equal("HandHeldJobsScreen", PhoneSession.Activity(screen));
                Assert.Contains("TextView 'Repair'", screen);

                screen = phone.Send("tap " + PhoneSession.Panel(screen, "Jobs"));
                Assert.Equal("DiaryWeekActivity", PhoneSession.Activity(screen));
                phone.Send("back");

                phone.Send("tap Repair");
                screen = WaitForJobScreen(phone);
                Assert.Contains("Started Travelling (jobMenuItemCommand)", screen);
                Assert.Equal("TabbedWebViewer", PhoneSession.Activity(screen));
                screen = phone.Send("back");
                Assert.Equal("HandHeldJobsScreen", PhoneSession.Activity(screen));
            }
        }

        /// <summary>Time booked on the day view goes to the server (AVAILABILITY|MODIFY add), comes back as a block, and a long press on the block deletes it there (remove).</summary>
        [Fact]
        public void BookedTimeIsAddedAndDeleted()
        {
            OpenDiary();
            m_device.Phone.Send("menu Book time");
            m_device.Phone.Send("menu Training");
            m_device.Phone.Send("draw eventsLayout 100," + At(11, 0));
            m_device.Phone.WaitFor("toast: Please select the end of the Training");
            // The day arrows only change the day; a weekend day without events is skipped, so one more nextDay may be needed.
            string title = "title: TextView '" + DateTime.Today.ToString("ddd d MMM") + "'";
            string arrows = m_device.Phone.Send("wait 1500") + m_device.Phone.Send("tap nextDay") + m_device.Phone.Send("wait 1500")
                + m_device.Phone.Send("tap prevDay") + m_device.Phone.Send("wait 1500");
            arrows += m_device.Phone.Screen.Contains(title) ? "" : m_device.Phone.Send("tap nextDay") + m_device.Phone.Send("wait 1500");
            Assert.DoesNotContain("toast: Please select", arrows);
            Assert.Contains(title, m_device.Phone.Screen);
            m_device.Phone.Send("draw eventsLayout 100," + At(12, 0));
            m_device.Phone.WaitFor("Are you sure you want to add Training from 11:00 to 12:00");
            m_device.Phone.Send("dialog Yes");
            m_device.Phone.WaitFor("toast: The availability was successfully added");
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            Assert.Contains("type=\"2\" fromdt=\"" + today + "T11:00:00\" todt=\"" + today + "T12:00:00\" deleted=\"N\"", m_device.Server.Store("diary"));

            m_device.Phone.WaitFor("DiaryTextView 'Training'");
            m_device.Phone.Send("wait 1500");
            m_device.Phone.Send("longtap Training");
            m_device.Phone.WaitFor("Do you want to delete this Training?");
            m_device.Phone.Send("dialog Yes");
            m_device.Phone.WaitFor("toast: The item has been deleted");
            Assert.Contains("type=\"2\" fromdt=\"" + today + "T11:00:00\" todt=\"" + today + "T12:00:00\" deleted=\"Y\"", m_device.Server.Store("diary"));
        }

        /// <summary>A long press on a free time (tomorrow) offers Schedule New Job; the job with its customer goes to the server (JOB|NEW) and comes back into the diary.</summary>
        [Fact]
        public void ScheduledJobIsSentAndComesBack()
        {
            XElement template = XDocument.Parse(m_device.Server.Store("templates")).Root.Elements("template")
                .First(t => (string)t.Element("templatetype") == "job" && (string)t.Element("createinppc") == "Y");
            int minutes = (int)template.Element("duration");
            DateTime start = FreeStart(DateTime.Today.AddDays(1), minutes);
            OpenDiary();
            m_device.Phone.Send("tap nextDay");
            // The diary takes a long press only 1.5 s after a tap (MyGestureDetector).
            m_device.Phone.Send("wait 1500");
            m_device.Phone.Send("longtap eventsLayout 100," + At(start.Hour, start.Minute));
            m_device.Phone.WaitFor("[0] Schedule New Job");
            m_device.Phone.Send("menu Schedule New Job");
            m_device.Phone.WaitFor("timesSpinner: Spinner '" + start.ToString("H:mm") + "'");
            m_device.Phone.Send("tap chooseCustomerButton");
            m_device.Phone.Send("type customerlookupfilter Smith");
            m_device.Phone.Send("tap customerlookupsearchbutton");
            m_device.Phone.WaitFor("J Smith");
            m_device.Phone.Send("pick List 0");
            m_device.Phone.Send("tap customerlookupok");
            m_device.Phone.Send("back");
            m_device.Phone.Send("tap okButton");
            m_device.Phone.WaitFor("toast: The new job will be sent to the server at the next synchronisation");

            string name = (string)template.Element("name");
            string screen = m_device.Phone.WaitFor("'" + start.ToString("HH:mm") + " - " + start.AddMinutes(minutes).ToString("HH:mm") + "\\n" + name + "\\nNew " + name + " job'");
            Assert.Equal("DiaryDayActivity", PhoneSession.Activity(screen));
            Assert.Contains(Jobs(), e => (string)e.Attribute("createdby") == DeviceFixture.USER_ID && (string)e.Attribute("customerid") == "C100"
                && Start(e.Element("job")) == start);
        }

        /// <summary>Tapping a diary note of the office on the day view shows it.</summary>
        [Fact]
        public void DiaryNoteIsShown()
        {
            XElement note = XDocument.Parse(m_device.Server.Store("diary")).Root.Elements("diarynote")
                .First(n => (string)n.Attribute("user") == DeviceFixture.USER_ID && ((DateTime)n.Attribute("diarydate")).Date == DateTime.Today);
            OpenDiary();
            string screen = m_device.Phone.Send("tap " + note.Value);
            Assert.Equal("ShowNoteActivity", PhoneSession.Activity(screen));
            Assert.Contains(((DateTime)note.Attribute("diarydate")).ToString("HH:mm") + "\\n\\n" + note.Value + "'", screen);
        }

        /// <summary>New > New Job lists the templates the handset may create and opens the new job's screen at its first step; left mid-way, it stays the current job; once done, the job's costing is kept with it.</summary>
        [Fact]
        public void NewJobIsMadeOnTheHandset()
        {
            OpenDiary();
            m_device.Phone.Send("menu New");
            string screen = m_device.Phone.Send("menu New Job");
            Assert.Equal("SelectNewJob", PhoneSession.Activity(screen));
            Assert.Contains("[0] Repair", screen);

            m_device.Phone.Send("pick List 0");
            screen = WaitForJobScreen(m_device.Phone);
            Assert.Contains("Started Travelling (jobMenuItemCommand)", screen);
            Assert.Equal("TabbedWebViewer", PhoneSession.Activity(screen));

            // The costing goes under the job's negative id (-2), the job|done under TMP2.
            int log = m_device.Server.Log.Length;
            m_device.Phone.JobMenu("Started Travelling");
            m_device.Phone.WaitFor("menu: Arrived");
            m_device.Phone.JobMenu("Arrived");
            m_device.Phone.WaitFor("menu: Done");
            // With no contract, the job is offered the tasks under the company id.
            m_device.Phone.Send("tap Work");
            m_device.Phone.Send("tap Tasks");
            Assert.Contains("[0] Call-out visit - CALL01", m_device.Phone.Send("menu Add task"));
            m_device.Phone.Send("back");
            m_device.Phone.Send("back");
            // Left mid-way, it stays the current job: its id is not -1, "no current job".
            m_device.Phone.Send("back");
            m_device.Phone.Send("menu New");
            m_device.Phone.SendAndWaitFor("menu New Job", "toast: You must clear the current job before you can create another job");
            m_device.Phone.SendAndWaitFor("menu Go To Current Job", "menu: Done");
            // Reopened, its form alone answers a tap: one Back from Tasks returns to it.
            WaitForJobScreen(m_device.Phone);
            m_device.Phone.Send("tap Work");
            m_device.Phone.Send("tap Tasks");
            Assert.Equal("TabbedWebViewer", PhoneSession.Activity(m_device.Phone.Send("back")));
            m_device.Phone.JobMenu("Done");
            m_device.Phone.SendAndWaitFor("dialog Yes", "toast: Job sent");
            m_device.Server.WaitForLog("alice jobcosting|done|| job -", log, 90);
            Assert.Contains(Jobs(), e => (string)e.Attribute("createdonhandheld") == "Y" && (string)e.Attribute("status") == "done"
                && e.Element("history").Element("jobcosting") != null);
        }

        /// <summary>An activity filled in on its form is kept in the list and, once sent, reaches the server (ACTIVITY|DONE) with its fields.</summary>
        [Fact]
        public void ActivityIsFilledInAndSent()
        {
            OpenDiary();
            m_device.Phone.Send("menu New");
            m_device.Phone.Send("menu New activity");
            m_device.Phone.Send("tap addButton");
            m_device.Phone.Send("pick List 0");
            m_device.Phone.WaitFor("TextView 'Mileage'");
            m_device.Phone.Send("type template_edit_text 45210");
            m_device.Phone.Send("tap Tyres checked");
            string screen = m_device.Phone.Send("menu Save");
            Assert.Equal("ActivitiesList", PhoneSession.Activity(screen));
            Assert.Contains("[0] Vehicle check: ", screen);

            m_device.Phone.Send("pick List 0");
            m_device.Phone.Send("tap sendButton");
            int log = m_device.Server.Log.Length;
            screen = m_device.Phone.Send("dialog Yes");
            Assert.DoesNotContain("Vehicle check: ", screen);
            m_device.Server.WaitForLog("alice activity|done", log);
            Assert.Contains("<mileage type=\"textbox\">45210</mileage>", m_device.Server.Store("received"));
            Assert.Contains("<tyres type=\"checkbox\">Y</tyres>", m_device.Server.Store("received"));
        }

        /// <summary>The day view, from the Jobs panel of the home screen.</summary>
        private string OpenDiary()
        {
            string screen = m_device.Phone.Send("tap " + PhoneSession.Panel(m_device.Phone.Screen, "Jobs"));
            Assert.Equal("DiaryDayActivity", PhoneSession.Activity(screen));
            return screen;
        }

        /// <summary>The job screen once its tabs are up and its Loading dialog has gone.</summary>
        private static string WaitForJobScreen(PhoneSession aPhone)
        {
            string screen = aPhone.WaitFor("TextView 'Job Data'");
            for (int i = 0; i < 60 && (screen.Contains("TabHost [tab -1]") || screen.Contains("\ndialog: Processing")); i++)
            {
                screen = aPhone.Send("wait 500");
            }
            return screen;
        }

        /// <summary>The y of a time of day on the day view's events.</summary>
        private static int At(int aHour, int aMinute)
        {
            return (aHour - 8) * PIXELS_AN_HOUR + aMinute * PIXELS_AN_HOUR / 60;
        }

        private IEnumerable<XElement> Jobs()
        {
            return XDocument.Parse(m_device.Server.Store("jobs")).Root.Elements("entry");
        }

        /// <summary>The &lt;job&gt;s of the store open for the fixture's user.</summary>
        private IEnumerable<XElement> OpenJobs()
        {
            return Jobs().Where(e => (string)e.Attribute("assignee") == DeviceFixture.USER_ID && (string)e.Attribute("status") == "open")
                .Select(e => e.Element("job"));
        }

        /// <summary>The first quarter hour of a day from 08:00 where aMinutes touch none of the user's open jobs and diary notes (Schedule New Job refuses touching ones) and end by 17:00.</summary>
        private DateTime FreeStart(DateTime aDay, int aMinutes)
        {
            var taken = OpenJobs().Select(j => Tuple.Create(Start(j), Start(j).AddMinutes((int)j.Element("periods").Element("period").Element("duration"))))
                .Concat(XDocument.Parse(m_device.Server.Store("diary")).Root.Elements("diarynote").Where(n => (string)n.Attribute("user") == DeviceFixture.USER_ID)
                    .Select(n => Tuple.Create((DateTime)n.Attribute("diarydate"), ((DateTime)n.Attribute("diarydate")).AddMinutes((int)n.Attribute("duration"))))).ToList();
            DateTime start = aDay.AddHours(8);
            while (taken.Any(t => start <= t.Item2 && start.AddMinutes(aMinutes) >= t.Item1))
            {
                start = start.AddMinutes(15);
            }
            Assert.True(start.AddMinutes(aMinutes) <= aDay.AddHours(17), "No free time on " + aDay.ToString("d"));
            return start;
        }

        private static DateTime Start(XElement aJob)
        {
            return DateTime.Parse(aJob.Element("periods").Element("period").Element("scheduleddt").Value);
        }

        /// <summary>How a job's block starts on the day view: "09:00 - 10:00\nService ACM-1001".</summary>
        private static string Block(XElement aJob)
        {
            DateTime start = Start(aJob);
            DateTime end = start.AddMinutes((int)aJob.Element("periods").Element("period").Element("duration"));
            string reference = (string)aJob.Element("foreignref");
            return start.ToString("HH:mm") + " - " + end.ToString("HH:mm") + "\\n" + (string)aJob.Element("displayjobtype") + (reference == null ? "" : " " + reference);
        }

        private static void UseHandheldJobsScreen(string aCompanyFile)
        {
            string text = File.ReadAllText(aCompanyFile);
            text = text.Replace("  </settings>", "    <group name=\"StartScreen\">\n      <UseHandheldJobsScreen type=\"Boolean\">Y</UseHandheldJobsScreen>\n" +
                                                 "      <InitialJobListView type=\"Integer\">5</InitialJobListView>\n" +
                                                 "      <OnJobCompleteGotToHandheldJobsScreen type=\"Boolean\">Y</OnJobCompleteGotToHandheldJobsScreen>\n    </group>\n  </settings>");
            File.WriteAllText(aCompanyFile, text);
        }
    }
}
