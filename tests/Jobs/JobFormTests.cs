using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Aldator.Tests.Jobs
{
    /// <summary>
    /// Jobs on the device from the home screen: a job opened,
    /// worked on its template form (fields, a signature, the outcome) and sent; the job form's
    /// sub-screens; the site history; the job sheet.
    /// </summary>
    public class JobFormTests : IClassFixture<DeviceFixture>
    {
        // A signature: strokes across the whole pad (the app wants 0.5 % of the picture inked).
        private const string SIGNATURE = "10,20 670,60 10,100 670,140 10,180 670,220 10,260 670,300 10,340 670,380 10,420 670,460";
        private readonly DeviceFixture m_device;

        public JobFormTests(DeviceFixture aDevice)
        {
            m_device = aDevice;
            m_device.Phone.Home();
        }

        private PhoneSession Phone { get { return m_device.Phone; } }

        /// <summary>
        /// The Repair job is opened from the diary, travelled to, worked (a field typed, a
        /// choice made, the customer's signature, a note) and done: the server keeps its travel
        /// events, the note, the signature file, JOB|DONE with the entered data and periods, and
        /// the job costing.
        /// </summary>
        [Fact]
        public void JobIsWorkedSignedAndSent()
        {
            int log = m_device.Server.Log.Length;
            OpenJob(false, "13:00 - 14:30\\nRepair ACM-1002\\nNo hot water");
            Assert.Contains("Spinner '<Please Select>' [disabled", Phone.Screen);
            Phone.JobMenu("Started Travelling");
            Phone.WaitFor("menu: Arrived");
            WaitForNoDialog();
            Phone.JobMenu("Arrived");
            Phone.WaitFor("menu: Done");
            WaitForNoDialog();
            Phone.Send("type template_edit_text Diverter valve stuck");
            Assert.Contains("Spinner 'Fixed' [selected 1]", Phone.Send("pick <Please Select> 1"));

            Phone.Send("tap Sign off");
            Assert.Contains("[0] No signature taken for Customer", Phone.Send("tap Signatures"));
            Phone.Send("tap No signature taken for Customer");
            Phone.Send("draw SigneeTab_LinearLayoutMain " + SIGNATURE);
            Assert.Contains("SigneeNameTab_m_editTextSigneeName", Phone.Send("tap SigneeTab_btnOk"));
            Phone.Send("type SigneeNameTab_m_editTextSigneeName John Smith");
            Assert.Contains("[0] Customer (John Smith) signed at", Phone.Send("tap SigneeNameTab_btnGetSigneeNameFinish"));
            Phone.Send("back");
            // Signed again once the job is opened anew: only the new signature goes with the job.
            Phone.Send("back");
            Phone.Send("tap 13:00 - 14:30\\nRepair ACM-1002\\nNo hot water");
            Phone.WaitFor("menu: Done", 20);
            WaitForNoDialog();
            Phone.Send("tap Sign off");
            Phone.Send("tap " + Regex.Match(Phone.Send("tap Signatures"), "\\[0\\] (Customer [^\\n]*)").Groups[1].Value);
            Phone.Send("dialog Yes");
            Phone.Send("draw SigneeTab_LinearLayoutMain " + SIGNATURE);
            Phone.Send("tap SigneeTab_btnOk");
            Phone.Send("type SigneeNameTab_m_editTextSigneeName John Smith");
            Phone.Send("tap SigneeNameTab_btnGetSigneeNameFinish");
            Phone.Send("back");

            Phone.JobMenu("Add Note");
            Phone.Send("type editText Customer wants a quote for a new boiler");
            Phone.Send("tap button");
            Phone.JobMenu("Done");
            Phone.SendAndWaitFor("dialog Yes", "toast: Job sent");

            SyncUntilInLog("alice jobcosting|done|| job 1002", log);
            string sent = m_device.Server.Log.Substring(log);
            Assert.Contains("alice job|travelevent|| job 1002", sent);
            Assert.Contains("alice job|noteadded|| job 1002", sent);
            Assert.Matches("alice sendfile signature_\\S+_1002_\\.jpg job 1002", sent);

            XElement entry = StoreJob("1002");
            Assert.Equal("done", (string)entry.Attribute("status"));
            Assert.Equal(new[] { "Job Opened", "Started Travelling", "Arrived" },
                entry.Element("history").Descendants("event").Select(e => e.Value).Take(3));
            Assert.Equal("Customer wants a quote for a new boiler", (string)entry.Element("notes").Element("note"));
            XElement done = entry.Element("done").Element("job");
            XElement data = done.Element("jobdata");
            Assert.Equal("Diverter valve stuck", (string)data.Element("fault"));
            Assert.Equal("Fixed", (string)data.Element("status"));
            Assert.Equal("John Smith", (string)data.Element("signatures").Element("item").Element("enteredname"));
            Assert.Single(done.Element("signaturecontrols").Elements("signature"));
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd") + "T13:00:00", (string)done.Element("periods").Element("period").Element("scheduleddt"));
            Assert.NotNull(entry.Element("history").Element("jobcosting"));
        }

        /// <summary>
        /// The Install job's form opens each of its sub-screens (alerts, customer, running
        /// late, dynamic data, tasks, parts, stock used, assets, barcodes, list, grid and advanced
        /// lists, room survey, attachments); what they add goes back with the job. The outcome
        /// decides the checks: "Installed" is refused while the survey rooms are not processed,
        /// "Could not install" is sent.
        /// </summary>
        [Fact]
        public void JobFormSubScreensWorkAndTheirDataIsSent()
        {
            int log = m_device.Server.Log.Length;
            OpenJob(true, "14:00 - 16:00\\nInstall ACM-1006\\nNew boiler");

            Assert.Contains("clearAlertsTextView: TextView 'Dog on site. Customer is hard of hearing: knock loudly.'", Phone.Send("tap Alerts"));
            Phone.Send("tap buttonClearAlerts");
            Assert.Contains("customerActivityTextView: TextView 'Mr J Smith", Phone.Send("tap Customer"));
            Phone.Send("menu Look up");
            Phone.Send("type customerlookupfilter Nobody");
            Phone.Send("tap customerlookupsearchbutton");
            Phone.WaitFor("Add new customer", 10);
            Assert.Equal("MapCustomerSearch", PhoneSession.Activity(Phone.Send("menu Add new customer")));
            Phone.Send("back");
            Phone.Send("back");
            Phone.Send("back");
            Phone.Send("tap Running late");
            Phone.Send("pick spinnerReasons 1");
            Phone.Send("pick spinnerLateness 2");
            Assert.Equal("TabbedWebViewer", PhoneSession.Activity(Phone.Send("tap buttonOK")));
            string screen = Phone.Send("tap Extra data");
            Assert.Equal("DynamicDataList", PhoneSession.Activity(screen));
            Assert.Contains("[0] Gas check: appliance Gas fire, pressure 20", screen);
            Phone.Send("back");

            Phone.Send("tap Work");
            Phone.Send("tap Tasks");
            Phone.Send("menu Add task");
            Phone.Send("type taskFilter pump");
            // Each task is listed once: the system database's tasks and NTSDData's are the same rows.
            Assert.Single(Regex.Matches(Phone.Send("tap searchImageView"), "Replace pump").Cast<Match>());
            Phone.Send("pick List 0");
            Phone.Send("tap bTaskOk");
            Phone.Send("tap ButtonAddDoneQty");
            Phone.Send("tap CheckBoxTaskComplete");
            Assert.Contains("[0] Replace pump (REP01)", Phone.Send("tap ButtonTaskAddOk"));
            // A tap on a task opens its menu (with the row's position) once no second tap came.
            Phone.Send("pick List 0");
            Phone.WaitFor("[0] Edit", 10);
            Phone.Send("menu Edit");
            Phone.Send("type EditTextDoneQty 3");
            Assert.Contains("3 of 0 done", Phone.Send("tap ButtonTaskAddOk"));
            Phone.Send("back");
            Assert.Equal("PartsActivity", PhoneSession.Activity(Phone.Send("tap Parts")));
            Phone.Send("back");
            Assert.Equal("StockUsed", PhoneSession.Activity(Phone.Send("tap Stock used")));
            Phone.Send("menu Add");
            Phone.Send("pick List " + Regex.Match(Phone.Send("screen"), "\\[(\\d+)\\] [^\\n]*VALV22").Groups[1].Value);
            Phone.Send("tap button_ok");
            Phone.Send("tap QtyPlusButton");
            Phone.Send("tap MisuseAbuseN");
            Assert.Contains("VALV22 | 22mm isolating valve | 1.0 used", Phone.Send("tap confirmQty"));
            Phone.Send("back");

            Phone.Send("tap Assets");
            Phone.Send("menu Add");
            // The asset screen takes no choice for a second after its spinners are filled.
            Phone.Send("wait 1500");
            Phone.Send("pick editAssetsActivity_Type_spinner 1");
            // The type fills the sub type, make, model, category and sub category in turn.
            Phone.WaitFor("editAssetsActivity_subCategory_spinner: Spinner 'Gas'", 10);
            Phone.Send("type editAssetsActivity_Location_edittext Kitchen");
            Phone.Send("tap editAssetsActivity_termplate_button");
            Phone.WaitFor("TextView 'Serial number'", 10);
            Phone.Send("type template_edit_text GX30-0042");
            Assert.Contains("[0] Boiler, Combi, Worcester, Greenstar 30i", Phone.Send("tap OK"));
            Phone.Send("back");

            Phone.Send("tap Serial numbers");
            Phone.Send("menu Add");
            Phone.Send("scan SN-4410");
            Phone.WaitFor("[0] SN-4410", 10);
            Phone.Send("back");

            Phone.Send("tap Readings (0)");
            Phone.Send("menu New");
            Phone.Send("type EditText Gas meter");
            Phone.Send("type EditText[1] 1234.5");
            Assert.Contains("[0] Gas meter | 1234.5", Phone.Send("menu OK"));
            Phone.Send("back");
            Phone.Send("tap Gas checks (0)");
            Phone.Send("menu New");
            Phone.WaitFor("TextView 'Pressure'", 10);
            Phone.Send("type template_edit_text Boiler");
            Phone.Send("type template_edit_text[1] 21");
            Assert.Contains("[0] Boiler | 21", Phone.Send("menu Save"));
            Phone.Send("back");
            Phone.Send("tap Appliances (0)");
            Phone.Send("menu New");
            Phone.WaitFor("template_edit_text: EditText", 10);
            Phone.Send("type template_edit_text Cooker");
            Phone.Send("type template_edit_text[1] 19");
            Assert.Contains("Button 'Appliances (1)'", Phone.Send("back"));
            Phone.Send("tap Rooms");
            Phone.Send("menu Add Parent");
            Phone.WaitFor("TextView 'Room'", 10);
            Phone.Send("type template_edit_text Kitchen");
            Phone.Send("menu Save");
            Phone.Send("longtap List 0");
            Phone.Send("menu Add Child");
            Phone.WaitFor("TextView 'Pressure'", 10);
            Phone.Send("type template_edit_text Hob");
            Assert.Contains("[1] Hob", Phone.Send("menu Save"));
            Phone.Send("back");

            Phone.Send("tap Survey");
            Phone.Send("tap Tasks");
            Assert.Contains("[1] Kitchen | No tasks added", Phone.WaitFor("Kitchen", 10));
            Phone.Send("pick List 1");
            Phone.Send("menu Edit");
            Phone.WaitFor("Replace sink trap", 10);
            Phone.Send("tap Replace sink trap");
            Phone.Send("tap plusQty");
            Phone.Send("menu Done");
            Assert.Contains("[1] Kitchen | 1 task added", Phone.Send("dialog Yes"));
            Phone.Send("back");

            string photo = Path.Combine(Phone.PhoneFolder, "photo.jpg");
            using (var file = File.Create(photo))
            {
                Android.Graphics.Bitmap.CreateBitmap(40, 30, Android.Graphics.Bitmap.Config.Rgb565).Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, file);
            }
            Phone.Send("tap attach");
            Phone.Send("menu New");
            Phone.Send("menu New photo");
            Phone.Send("dialog " + photo);
            Phone.WaitFor("[0] Added on", 10);
            // A clip recorded and then discarded leaves nothing to lose: back leaves without asking.
            Phone.Send("menu New");
            Phone.Send("menu New audio");
            Phone.Send("tap microphone");
            Phone.Send("tap microphone");
            Phone.Send("tap microphoneRetake");
            Phone.Send("dialog Yes");
            Assert.Equal("AttachmentsListView", PhoneSession.Activity(Phone.Send("back")));
            Phone.Send("back");

            Phone.Send("tap Job Data");
            Phone.Send("pick <Please Select> 1");
            Assert.Contains("You must process all rooms in the tasks", Phone.JobMenu("Done"));
            // The form shows the page of the control that stopped it.
            Assert.Contains("[tab 4 'Survey']", Phone.Screen);
            Phone.Send("tap Job Data");
            Phone.Send("pick Installed 2");
            Phone.JobMenu("Done");
            Phone.SendAndWaitFor("dialog Yes", "toast: Job sent");

            SyncUntilInLog("alice job|done|| job 1006", log);
            // The photo went through the file queue (filequeue) as it was queued: not compressed.
            m_device.Server.WaitForLog(" job 1006 -> kept as file", log);
            Assert.Matches("kind=\"attachment\" user=\"alice\" jobid=\"1006\" description=\"[^\"]*\" compressed=\"N\"", m_device.Server.Store("files"));
            // The stock used on the job goes with it (OOSTOCK|USED).
            SyncUntilInLog("alice oostock|used|| job 1006", log);
            Assert.Contains("alice message|new|| job 1006", m_device.Server.Log.Substring(log));
            // The running-late message goes to "system", the office.
            Assert.Contains(XElement.Parse(m_device.Server.Store("messages")).Elements("message"),
                m => (string)m.Attribute("to") == "system" && (string)m.Attribute("jobid") == "1006" && m.Value.StartsWith("ETA Update"));
            XElement data = StoreJob("1006").Element("done").Element("job").Element("jobdata");
            Assert.Equal("Could not install", (string)data.Element("outcome"));
            Assert.Equal("", (string)data.Element("hidealerts").Element("alerts"));
            Assert.Equal("REP01", (string)data.Element("tasks").Descendants("code").First());
            Assert.Equal("3.00", (string)data.Element("tasks").Descendants("doneqty").First());
            Assert.Equal("GX30-0042", data.Element("assets").Descendants().First(e => e.Value == "GX30-0042").Value);
            Assert.Contains("SN-4410", (string)data.Element("serials"));
            Assert.Equal("1234.5", (string)data.Element("readings").Descendants("reading").Single());
            Assert.Equal("21", (string)data.Element("checks").Descendants("pressure").Single());
            Assert.Equal("Cooker", (string)data.Element("appliances").Descendants("appliance").Single());
            Assert.Equal(new[] { "Kitchen" }, data.Element("rooms").Descendants("room").Select(e => e.Value));
            Assert.Equal("Hob", (string)data.Element("rooms").Descendants("appliance").Single());
        }

        /// <summary>
        /// The Service job's History tab asks the server (JOB|HISTORY) for the visits at the
        /// same customer and lists them; a visit opens its details.
        /// </summary>
        [Fact]
        public void SiteHistoryListsEarlierVisitsAtTheCustomer()
        {
            int log = m_device.Server.Log.Length;
            OpenJob(false, "09:00 - 10:00\\nService ACM-1001\\nAnnual boiler service");
            Phone.Send("tap History");
            Phone.Send("tap siteHistoryQueryServerButton");
            Phone.Send("pick monthSpinner_ 1");
            Phone.Send("tap goButton_");
            string screen = Phone.WaitFor("siteHistoryQueryServerButton: Button 'Search again'", 20);
            Assert.Contains("alice job|history||", m_device.Server.Log.Substring(log));
            // Jobs done at the customer by other tests of this class come first.
            Match visit = Regex.Match(screen, "\\[(\\d+)\\] Service ACM-1000 \\| Completed on " + DateTime.Today.AddDays(-90).ToString("dd/MM/yyyy") + " by Alice Archer");
            Assert.True(visit.Success, screen);

            screen = Phone.Send("pick List " + visit.Groups[1].Value);
            Assert.Equal("SiteHistoryVisitDetails", PhoneSession.Activity(screen));
            Assert.Contains("TextView 'Job ACM-1000'", screen);
        }

        /// <summary>
        /// The Job Sheet tab is the sheet 005's JobSheetMaker builds from the job as saved:
        /// the customer, and after a note is added (which rebuilds it) the fields typed and the note.
        /// </summary>
        [Fact]
        public void JobSheetShowsTheCustomerTheFieldsAndNotes()
        {
            OpenJob(false, "09:00 - 10:00\\nService ACM-1001\\nAnnual boiler service");
            string sheet = Phone.Send("tap Job Sheet");
            Assert.Contains("jobSheetWebViewer: WebView 'Service ACM-1001 Acme Heating Ltd, 1 High Street, Leeds, LS1 1AA", sheet);
            Assert.Contains("Customer Mr J Smith 12 Park Road Headingley Leeds West Yorkshire LS6 2AB", sheet);
            Assert.DoesNotContain("Work done", sheet);

            Phone.Send("tap Job Data");
            Phone.Send("type template_edit_text Flue checked");
            Phone.Send("pick <Please Select> 2");
            Phone.JobMenu("Add Note");
            Phone.Send("type editText Gas meter moved");
            Phone.Send("tap button");
            sheet = Phone.Send("tap Job Sheet");
            Assert.Contains("Work done Flue checked Result Advice given", sheet);
            Assert.Matches("Notes Alice Archer \\d\\d/\\w+/\\d{4} \\d\\d:\\d\\d Gas meter moved", sheet);
        }

        /// <summary>
        /// A note longer than one stored row (254 characters) added after another note: the
        /// sheet shows both notes whole (the long note's rows must not take the other note's RecID).
        /// </summary>
        [Fact]
        public void LongNoteAddedAfterAnotherKeepsBothOnTheJobSheet()
        {
            string longNote = string.Concat(Enumerable.Repeat("Pipework lagged in the loft. ", 10)).Trim();
            OpenJob(true, "10:00 - 10:45\\nService ACM-1003\\nLandlord gas safety check");
            Phone.JobMenu("Add Note");
            Phone.Send("type editText Keys with the neighbour");
            Phone.Send("tap button");
            Phone.JobMenu("Add Note");
            Phone.Send("type editText " + longNote);
            Phone.Send("tap button");
            string sheet = Phone.Send("tap Job Sheet");
            Assert.Contains("Keys with the neighbour", sheet);
            Assert.Contains(longNote, sheet);
        }

        /// <summary>From home: the diary (the next day when asked), then the job's block; the job data tab once loaded.</summary>
        private void OpenJob(bool tomorrow, string block)
        {
            Phone.Send("tap " + Regex.Match(Phone.Send("screen"), "TextView '(Jobs[^']*)'").Groups[1].Value);
            Phone.WaitFor("DiaryTextView", 10);
            if (tomorrow)
            {
                Phone.Send("tap nextDay");
                Phone.WaitFor(block, 10);
                // The diary takes a tap on a job a moment after the day has changed.
                Phone.Send("wait 1500");
            }
            Phone.Send("tap " + block);
            Phone.WaitFor("TextView 'Job Data'", 20);
            Phone.WaitFor("menu: " + (block.Contains("Repair") ? "Started Travelling" : "Done"), 10);
            WaitForNoDialog();
        }

        /// <summary>Waits until the screen shows no dialog (Processing...): input goes to a dialog while one shows.</summary>
        private string WaitForNoDialog()
        {
            string screen = Phone.Send("screen");
            for (int i = 0; i < 40 && screen.Contains("\ndialog"); i++)
            {
                screen = Phone.Send("wait 500");
            }
            return screen;
        }

        /// <summary>A job's messages go at the next sync: asks for one (diary menu) until the server has the text.</summary>
        private void SyncUntilInLog(string aText, int aFrom)
        {
            for (int i = 0; i < 3 && !m_device.Server.Log.Substring(aFrom).Contains(aText); i++)
            {
                Phone.WaitUntilSynced();
                if (PhoneSession.Activity(Phone.Screen) == "DiaryDayActivity")
                {
                    Phone.Send("menu Sync");
                }
                try
                {
                    m_device.Server.WaitForLog(aText, aFrom, 20);
                }
                catch (TimeoutException)
                {
                }
            }
            m_device.Server.WaitForLog(aText, aFrom, 1);
            Phone.WaitUntilSynced();
        }

        private XElement StoreJob(string aJobID)
        {
            return XElement.Parse(m_device.Server.Store("jobs")).Elements("entry").Single(e => (string)e.Attribute("jobid") == aJobID);
        }
    }
}
