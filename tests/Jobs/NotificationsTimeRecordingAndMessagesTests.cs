using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Mono.Data.Sqlite;
using Xunit;

namespace Aldator.Tests.Jobs
{
    /// <summary>
    /// Jobs on the device from the home screen: the job notifications
    /// that follow the office's changes, the break recorder, travel home with its mileage, the
    /// daily records of an earlier day, and messages between two users.
    /// </summary>
    public class NotificationsTimeRecordingAndMessagesTests : IClassFixture<DeviceFixture>
    {
        private readonly DeviceFixture m_device;

        public NotificationsTimeRecordingAndMessagesTests(DeviceFixture aDevice)
        {
            m_device = aDevice;
            m_device.Phone.Home();
        }

        /// <summary>
        /// A job the office gives alice, then moves, then gives to bob, reaches the phone at
        /// its next sync as the New, Updated and Removed notifications; tapping each clears it
        /// (DummyNewJobActivity, DummyJobUpdatedActivity, DummyJobRemovedActivity).
        /// </summary>
        [Fact]
        public void JobNotificationsFollowTheOfficesChanges()
        {
            m_device.Server.ChangeStore("jobs", jobs =>
            {
                XElement entry = new XElement(jobs.Elements("entry").First(e => (string)e.Attribute("assignee") == "alice" && (string)e.Attribute("status") == "open"));
                entry.SetAttributeValue("jobid", "1090");
                entry.Element("job").SetElementValue("jobid", "1090");
                entry.Element("job").SetElementValue("jobtitle", "Radiator bleed");
                entry.Element("job").SetElementValue("foreignref", "ACM-1090");
                jobs.Add(entry);
            });
            string screen = SyncUntil("Radiator bleed ACM-1090");
            Assert.Matches("\n  23: New Jobs - You have been sent:(\n.*)*\nRadiator bleed ACM-1090", screen);
            AssertNotificationClearedByTap(23);

            m_device.Server.ChangeStore("jobs", jobs =>
            {
                XElement scheduled = Job(jobs, "1090").Descendants("scheduleddt").First();
                scheduled.Value = DateTime.Parse(scheduled.Value).AddHours(5).ToString("yyyy-MM-ddTHH:mm:ss");
            });
            screen = SyncUntil("Radiator bleed ACM-1090(Moved)");
            Assert.Contains("\n  22: Jobs Updated - These have been updated:\nRadiator bleed ACM-1090(Moved)", screen);
            AssertNotificationClearedByTap(22);

            m_device.Server.ChangeStore("jobs", jobs => Job(jobs, "1090").SetAttributeValue("assignee", "bob"));
            screen = SyncUntil("A job has been removed:");
            Assert.Contains("\n  24: Job Removed - A job has been removed:\nRadiator bleed ACM-1090", screen);
            AssertNotificationClearedByTap(24);
        }

        /// <summary>Start Break and End Break from the home menu each go to the server as a travel event.</summary>
        [Fact]
        public void BreakIsStartedAndEndedFromTheMenu()
        {
            int stops = Count(m_device.Server.Store("received"), "<event>Stop Break</event>");

            string screen = m_device.Phone.Send("menu itMnuRecorder");
            Assert.Contains("dialog: Start Break?", screen);
            Assert.Contains("toast: Break started", m_device.Phone.Send("dialog Yes"));
            Assert.Contains("End Break (itMnuRecorder)", m_device.Phone.Send("menu"));
            screen = m_device.Phone.Send("menu itMnuRecorder");
            Assert.Contains("dialog: Stop Break?", screen);
            Assert.Contains("toast: Break ended", m_device.Phone.Send("dialog Yes"));

            // Each break asks for a sync; one asked for while another runs waits for the next timed one.
            m_device.Sync();
            WaitForStore("received", text => Count(text, "<event>Stop Break</event>") > stops);
            string received = m_device.Server.Store("received");
            Assert.True(received.LastIndexOf("<event>Start Break</event>") < received.LastIndexOf("<event>Stop Break</event>"), received);
        }

        /// <summary>
        /// In a job: once arrived, the job's Recorder (ExtraTravelEventChooser) starts a stage
        /// chosen from the company database's options and then stops the same one; both reach the
        /// job's history on the server. The job is a new one of alice's, done at the end.
        /// </summary>
        [Fact]
        public void RecorderInAJobStartsAndStopsAStage()
        {
            m_device.Server.ChangeStore("jobs", jobs =>
            {
                XElement entry = new XElement(Job(jobs, "1002"));
                entry.SetAttributeValue("jobid", "1091");
                entry.SetAttributeValue("status", "open");
                entry.SetAttributeValue("assignee", "alice");
                XElement job = entry.Element("job");
                job.SetElementValue("jobid", "1091");
                job.SetElementValue("jobtitle", "Leaking valve");
                job.SetElementValue("foreignref", "ACM-1091");
                job.Descendants("scheduleddt").First().Value = DateTime.Today.ToString("yyyy-MM-dd") + "T15:00:00";
                entry.Elements().Where(e => e.Name != "job").Remove();
                jobs.Add(entry);
            });
            SyncUntil("Leaking valve ACM-1091");
            string screen = m_device.Phone.Send("tap " + Regex.Match(m_device.Phone.Send("screen"), "TextView '(Jobs(?: \\(\\d+\\))?)'").Groups[1].Value);
            m_device.Phone.Send("tap " + Regex.Match(screen, "DiaryTextView '([^']*ACM-1091[^']*)'").Groups[1].Value);
            m_device.Phone.WaitFor("Started Travelling (jobMenuItemCommand)");
            m_device.Phone.JobMenu("jobMenuItemCommand");
            m_device.Phone.WaitFor("Arrived (jobMenuItemCommand)");
            m_device.Phone.JobMenu("jobMenuItemCommand");
            m_device.Phone.WaitFor("Done (jobMenuItemCommand)");

            screen = m_device.Phone.JobMenu("Recorder");
            Assert.Contains("addStageButton: Button 'Start'", screen);
            m_device.Phone.Send("pick stageDataSpinner 2");
            m_device.Phone.Send("tap addStageButton");
            screen = m_device.Phone.JobMenu("Recorder");
            Assert.Contains("stageDataSpinner: Spinner 'Fuel stop' [disabled, selected 2]", screen);
            Assert.Contains("addStageButton: Button 'Stop'", screen);
            m_device.Phone.Send("tap addStageButton");

            m_device.Phone.JobMenu("jobMenuItemCommand");
            m_device.Phone.Send("dialog Yes");
            m_device.Phone.WaitFor("== DiaryDayActivity");
            m_device.Phone.Home();
            m_device.Sync();
            WaitForStore("jobs", text => Job(XDocument.Parse(text).Root, "1091").Element("done") != null);
            string[] events = Job(XDocument.Parse(m_device.Server.Store("jobs")).Root, "1091").Descendants("event").Select(e => e.Value).ToArray();
            Assert.Contains("Start Fuel stop", events);
            Assert.Contains("Stop Fuel stop", events);
        }

        /// <summary>
        /// Travel home from the home menu: Start Travelling and Arrived each take the mileage
        /// and go to the server as "Starting End of Day" and "Finished Day"; the SatNav asks for
        /// the home address (HomeAddressActivity) and hands it to the maps app.
        /// </summary>
        [Fact]
        public void TravelHomeSendsTheStartAndEndOfTheDay()
        {
            string screen = m_device.Phone.Send("menu itMnuArriveHome");
            Assert.Contains("a_travelHome_b_main: Button 'Start Travelling'", screen);
            m_device.Phone.Send("tap a_travelHome_b_main");
            m_device.Phone.Send("type a_mileage_et_vehicle YX19 ABC");
            m_device.Phone.Send("type a_mileage_et_mileage 31234");
            screen = m_device.Phone.Send("tap a_mileage_b_ok");
            Assert.Contains("a_travelHome_b_main: Button 'Arrived'", screen);

            screen = m_device.Phone.Send("tap a_travelHome_b_runSatNav");
            Assert.Equal("HomeAddressActivity", PhoneSession.Activity(screen));
            m_device.Phone.Send("type HomePostcodeEditText LS6 2AB");
            m_device.Phone.Send("type HomeHouseNoEditText 12");
            screen = m_device.Phone.Send("tap HomeAddressOKButton");
            Assert.Contains("== another app: Intent { act=android.intent.action.VIEW dat=http://maps.google.com/maps?daddr=LS62AB }", screen);
            m_device.Phone.Send("back");

            screen = m_device.Phone.Send("tap a_travelHome_b_main");
            Assert.Contains("a_mileage_et_vehicle: EditText 'YX19 ABC'", screen);
            m_device.Phone.Send("type a_mileage_et_mileage 31261");
            screen = m_device.Phone.Send("tap a_mileage_b_ok");
            Assert.Contains("a_travelHome_b_main: Button 'Close'", screen);
            Assert.True(PhoneSession.IsHome(m_device.Phone.Send("tap a_travelHome_b_main")));

            m_device.Sync();
            WaitForStore("received", text => text.Contains("<mileage>31261</mileage>"));
            Assert.Equal("YX19 ABC", (string)TravelEvent("Starting End of Day", "31234").Element("vehicle"));
            Assert.Equal("YX19 ABC", (string)TravelEvent("Finished Day", "31261").Element("vehicle"));
        }

        /// <summary>
        /// The day before today, as the phone recorded it (ts_events), is offered on the Daily
        /// Records panel; its periods are costed at the travel, work and other rates, a period the
        /// user adds (AddPeriod) joins them, and Send gives the server TIMESHEET|DATA; the day is
        /// then not offered again.
        /// </summary>
        [Fact]
        public void DailyRecordOfTheDayBeforeIsSent()
        {
            DateTime day = DateTime.Today.AddDays(-1);
            RecordEvents(day, "ApplicationRun 08:00 0", "JobStartTraveling 08:30 1001", "JobArrived 09:00 1001",
                "JobClosed 10:15 1001", "ApplicationClosed 17:00 0");

            string screen = m_device.Phone.Send("tap Daily Records");
            Assert.Contains("[0] " + day.ToString("dd/MM/yyyy"), screen);
            screen = m_device.Phone.Send("pick List 0");
            Assert.Contains("08:30 - 09:00  Standard travel  Annual boiler service  0:30", screen);
            Assert.Contains("09:00 - 10:15  Standard work  Annual boiler service  1:15", screen);
            Assert.Contains("Total 9:00", screen);

            m_device.Phone.Send("menu Add Period");
            m_device.Phone.Send("pick a_addPeriod_s_startTime 1");
            m_device.Phone.Send("pick a_addPeriod_s_description 1");
            m_device.Phone.Send("tap a_addPeriod_ib_plus");
            screen = m_device.Phone.Send("tap a_addPeriod_b_ok");
            Assert.Contains("07:00 - 07:30  Standard other", screen);
            Assert.Contains("Total 9:30", screen);

            m_device.Phone.Send("menu Send");
            screen = m_device.Phone.Send("dialog Yes");
            Assert.Contains("toast: Daily record sent", screen);
            Assert.True(PhoneSession.IsHome(m_device.Phone.WaitFor("== StartScreen")));

            string dayText = day.ToString("yyyy-MM-dd");
            WaitForStore("received", text => text.Contains("<day>" + dayText + "</day>"));
            XElement[] periods = XDocument.Parse(m_device.Server.Store("received")).Descendants("period")
                .Where(p => (string)p.Element("day") == dayText).ToArray();
            Assert.Contains(periods, p => (string)p.Element("rate") == "TRA" && (string)p.Element("jobid") == "1001" && (string)p.Element("recordedminutes") == "30");
            Assert.Contains(periods, p => (string)p.Element("rate") == "STD" && (string)p.Element("jobid") == "1001" && (string)p.Element("recordedminutes") == "75");
            Assert.Contains(periods, p => (string)p.Element("enteredstarttime") == dayText + "T07:00:00" && (string)p.Element("enteredendtime") == dayText + "T07:30:00");
            Assert.Contains("toast: There are no Daily Records to process at the moment.", m_device.Phone.Send("tap Daily Records"));
        }

        /// <summary>Declining to process the daily records at log-out still goes through the protection stop screen.</summary>
        [Fact]
        public void LogOutDecliningDailyRecordsStillStopsProtection()
        {
            using (var bob = new PhoneSession(m_device.Server))
            {
                bob.SetUpAndLogIn("bob");
                RecordEvents(bob.PhoneFolder, DateTime.Today.AddDays(-1), "ApplicationRun 08:00 0", "ApplicationClosed 17:00 0");
                bob.Send("tap Protection");
                bob.Send("tap Leave Home");
                bob.Home();

                int log = m_device.Server.Log.Length;
                bob.Send("tap Log out");
                Assert.Contains("dialog: Process Daily Records", bob.Send("dialog Yes"));
                string screen = bob.Send("dialog No");
                Assert.Equal("ProtectionStopOnClose", PhoneSession.Activity(screen));
                bob.Send("tap ProtectionStopOnClose_okButton");
                bob.WaitFor("== LogInActivity");
                m_device.Server.WaitForLog("bob userprotection|stop|| -> ok", log);
            }
        }

        /// <summary>
        /// Bob's new message reaches alice at her next sync
        /// as a notification that opens the messages; she reads it and replies (MESSAGE|REPLY), and
        /// the search finds it by its text.
        /// </summary>
        [Fact]
        public void MessageFromBobReachesAliceAtHerNextSync()
        {
            string text = "Van keys are at the depot " + DateTime.Now.ToString("HHmmss");
            using (var bob = new PhoneSession(m_device.Server))
            {
                string screen = bob.SetUpAndLogIn("bob");
                bob.Send("tap " + Regex.Match(screen, "TextView '(Messages(?: \\(\\d+\\))?)'").Groups[1].Value);
                bob.Send("menu menuNewMessage");
                screen = bob.WaitFor("new_message_to: Spinner", 10);
                Assert.Contains("new_message_text: EditText 'Write your message here...'", screen);
                bob.Send("pick new_message_to 2");
                bob.Send("tap new_message_text");
                bob.Send("type new_message_text " + text);
                bob.Send("menu message_send_send_item");
                Assert.Contains("dialog: Send Message?", bob.Screen);
                bob.Send("dialog Yes");
                bob.WaitFor("toast: The message was sent successfully");
            }

            string alice = SyncUntil("Bob Baker: " + text);
            Assert.Matches("\n  21: New Messages - You have been sent:(\n.*)*\nBob Baker: " + Regex.Escape(text), alice);
            alice = m_device.Phone.Send("notification 21");
            Assert.Equal("MessagesList", PhoneSession.Activity(alice));
            Assert.DoesNotContain("\n  21: ", alice);

            alice = m_device.Phone.Send("pick List 0");
            Assert.Contains("TextViewMessageContent: TextView '" + text + "'", alice);
            m_device.Phone.Send("tap EditTextMessageText");
            m_device.Phone.Send("type EditTextMessageText Thanks, got them.");
            m_device.Phone.Send("menu messagereadmenuReply");
            m_device.Phone.WaitFor("toast: The message was sent successfully");
            WaitForStore("messages", store => store.Contains("Thanks, got them."));
            XElement reply = XDocument.Parse(m_device.Server.Store("messages")).Root.Elements("message").Last(m => m.Value == "Thanks, got them.");
            Assert.Equal("bob", (string)reply.Attribute("to"));
            Assert.Equal(XDocument.Parse(m_device.Server.Store("messages")).Root.Elements("message").Single(m => m.Value == text).Attribute("id").Value, (string)reply.Attribute("replyto"));

            m_device.Phone.WaitFor("== MessagesList");
            m_device.Phone.Send("menu menuMessageSearch");
            m_device.Phone.Send("type EditTextContaining43235 " + text.Substring(text.Length - 6));
            alice = m_device.Phone.Send("tap imageViewSearchMessage");
            Assert.Contains("[0] Bob Baker | ", alice);
            Assert.DoesNotContain("[1] ", alice);
        }

        /// <summary>
        /// Swiping the new-messages notification away (DummyDeleteActivity) clears its
        /// notices, so the next message's notification holds only that one.
        /// </summary>
        [Fact]
        public void DismissedMessageNotificationStartsAfresh()
        {
            AddOfficeMessage("Gas meter reading needed at 4 Mill Lane");
            SyncUntil("Office: Gas meter reading needed at 4 Mill Lane");
            string screen = m_device.Phone.Send("notification 21 dismiss");
            Assert.True(PhoneSession.IsHome(screen), screen);
            Assert.DoesNotContain("\n  21: ", screen);

            AddOfficeMessage("Van service on Friday");
            screen = SyncUntil("Office: Van service on Friday");
            Assert.Contains("\n  21: New Messages - You have been sent:\nOffice: Van service on Friday\n\n", screen);
        }

        /// <summary>The office leaves a message for alice in the store (the server reads it again at the next request).</summary>
        private void AddOfficeMessage(string aText)
        {
            m_device.Server.ChangeStore("messages", messages =>
            {
                int id = (int)messages.Attribute("nextid");
                messages.SetAttributeValue("nextid", id + 1);
                messages.Add(new XElement("message", new XAttribute("id", id), new XAttribute("from", "office"), new XAttribute("fromname", "Office"),
                    new XAttribute("to", "alice"), new XAttribute("entereddt", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")), new XAttribute("jobid", "0"), aText));
            });
        }

        /// <summary>Asks for a sync (after any running one) until the screen shows the text.</summary>
        private string SyncUntil(string aText)
        {
            m_device.Phone.WaitUntilSynced();
            m_device.Phone.Send("menu itmnSync");
            return m_device.Phone.WaitFor(aText);
        }


        /// <summary>Taps the notification: the screen it opens clears it and closes, back on the home screen.</summary>
        private void AssertNotificationClearedByTap(int aId)
        {
            string screen = m_device.Phone.Send("notification " + aId);
            Assert.True(PhoneSession.IsHome(screen), screen);
            Assert.DoesNotContain("\n  " + aId + ": ", screen);
        }

        private static XElement Job(XElement aJobs, string aJobID)
        {
            return aJobs.Elements("entry").Single(e => (string)e.Attribute("jobid") == aJobID);
        }

        private void WaitForStore(string aName, Func<string, bool> aDone)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(60);
            while (!aDone(m_device.Server.Store(aName)))
            {
                Assert.True(DateTime.UtcNow < end, "The server's " + aName + " store did not change: " + m_device.Server.Store(aName));
                m_device.Phone.Send("wait 500");
            }
        }

        private XElement TravelEvent(string aEvent, string aMileage)
        {
            return XDocument.Parse(m_device.Server.Store("received")).Descendants("travelevent")
                .Where(t => t.Element("event") != null)
                .SingleOrDefault(t => (string)t.Element("event") == aEvent && (string)t.Element("mileage") == aMileage);
        }

        private static int Count(string aText, string aPart)
        {
            return Regex.Matches(aText, Regex.Escape(aPart)).Count;
        }

        /// <summary>
        /// Events the phone recorded on an earlier day (ts_events), each "type HH:mm jobid": the
        /// test cannot wait a day, so it writes them into the phone's system database as the app
        /// writes them (TimesheetEvent.SaveToDB).
        /// </summary>
        private void RecordEvents(DateTime aDay, params string[] aEvents)
        {
            RecordEvents(m_device.Phone.PhoneFolder, aDay, aEvents);
        }

        private static void RecordEvents(string aPhoneFolder, DateTime aDay, params string[] aEvents)
        {
            string db = Path.Combine(aPhoneFolder, "sdcard", "Aldator", "Connect For Android", "Database", "system.db");
            using (var connection = new SqliteConnection("Data Source=" + db + ";Version=3;"))
            {
                connection.Open();
                foreach (string item in aEvents)
                {
                    string[] parts = item.Split(' ');
                    bool job = parts[2] != "0";
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO ts_events (eventtype, dt, reference, jobid, foreignref, jobdescription, displayjobtype) " +
                                              "VALUES (@type, @dt, @reference, @jobid, @foreignref, @reference, @displayjobtype)";
                        command.Parameters.AddWithValue("@type", parts[0]);
                        command.Parameters.AddWithValue("@dt", aDay.ToString("yyyy-MM-dd") + " " + parts[1] + ":00");
                        command.Parameters.AddWithValue("@reference", job ? "Annual boiler service" : "");
                        command.Parameters.AddWithValue("@jobid", int.Parse(parts[2]));
                        command.Parameters.AddWithValue("@foreignref", job ? "ACM-" + parts[2] : "");
                        command.Parameters.AddWithValue("@displayjobtype", job ? "Service" : "");
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
