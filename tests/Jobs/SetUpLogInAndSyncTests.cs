using System.IO;
using Xunit;

namespace Aldator.Tests.Jobs
{
    /// <summary>
    /// The jobs of set-up, log-in, named-user session, home menu, log-out, sync and refresh run
    /// on the device from the program's start.
    /// </summary>
    public class SetUpLogInAndSyncTests : IClassFixture<DeviceFixture>
    {
        private readonly DeviceFixture m_device;

        public SetUpLogInAndSyncTests(DeviceFixture aDevice)
        {
            m_device = aDevice;
            m_device.Phone.Home();
        }

        /// <summary>Blank fields and an unknown user are refused with the app's messages; a user of the company binds the device and log-in starts by itself.</summary>
        [Fact]
        public void SetUpRefusesBlankFieldsAndUnknownUserThenBindsTheDevice()
        {
            using (var phone = new PhoneSession(m_device.Server))
            {
                phone.Send("tap UserName");
                string screen = phone.Send("tap imageViewOK");
                Assert.Contains("toast: Please fill in the following blank fields:\nUser Id\nCompany\n", screen);
                Assert.Equal("LogInDetails", PhoneSession.Activity(screen));

                phone.Send("type txtCompanyID acme");
                phone.Send("type txtUserId nobody");
                phone.Send("tap imageViewOK");
                phone.WaitFor("txtServer");
                phone.Send("type txtServer http://127.0.0.1");
                phone.Send("type txtPort " + m_device.Server.Port);
                phone.Send("tap imageViewOK");
                screen = phone.WaitFor("toast: Unable to register. User nobody doesn't exist.");
                Assert.Equal("LogInDetails", PhoneSession.Activity(screen));

                int log = m_device.Server.Log.Length;
                phone.Send("type txtUserId bob");
                phone.Send("tap imageViewOK");
                phone.WaitFor("== SimpleHTMLViewer \"EULA\"");
                screen = phone.Send("tap button");
                Assert.Equal("LogInActivity", PhoneSession.Activity(screen));
                Assert.Contains("UserName: TextView 'bob'", screen);
                m_device.Server.WaitForLog("bob database|file|system", log);
            }
        }

        /// <summary>The app started again after working today logs in by itself and opens the home screen with its panels.</summary>
        [Fact]
        public void StartUpLogsInAndOpensTheHomeScreen()
        {
            int log = m_device.Server.Log.Length;
            string screen = m_device.Phone.Restart();
            Assert.Equal("LogInActivity", PhoneSession.Activity(screen));

            screen = m_device.Phone.WaitForHome();
            // The build users run (an even versionCode) is no beta: no BETA label.
            Assert.DoesNotContain("BETA Version", screen);
            foreach (string panel in new[] { "Jobs", "Messages", "Daily Records", "Stock", "One Office Stock", "Protection", "Document Library", "Log out" })
            {
                Assert.Contains("TextView '" + panel, screen);
            }
            m_device.Server.WaitForLog("alice admin|synchronise", log);
            m_device.Phone.WaitUntilSynced();
        }

        /// <summary>With LogInForced and LogOutForced set by the company, the engineer logs in and out on their own screens and the server hears of both.</summary>
        [Fact]
        public void NamedUserSessionLogsInAndOut()
        {
            using (var server = new ServerProcess(sample => ForceSessions(Path.Combine(sample, "company.xml"))))
            using (var phone = new PhoneSession(server))
            {
                phone.SetUp(DeviceFixture.USER_ID);
                string screen = phone.WaitFor("== LoggingIn", 90);
                Assert.Contains("LoggingIn_Users_Spinner: Spinner 'Alice Archer'", screen);
                // The start-up sync ends first: a sync asked for while one runs waits for the next timed one.
                server.WaitForLog("alice admin|synchronise", 0, 60);
                phone.WaitUntilSynced();

                screen = phone.Send("tap LoggingIn_OkButton");
                Assert.Equal("ProtectionOptions", PhoneSession.Activity(screen));
                server.WaitForLog("alice usersession|login|| -> ok", 0);
                phone.WaitUntilSynced();
                phone.Send("back");
                phone.WaitForHome();

                int log = server.Log.Length;
                phone.Send("tap Log out");
                screen = phone.Send("dialog Yes");
                Assert.Equal("LoggingOut", PhoneSession.Activity(screen));
                phone.Send("tap logOutButton");
                phone.WaitFor("== LogInActivity");
                server.WaitForLog("alice usersession|logout|| -> ok", log);
            }
        }

        /// <summary>Each panel and options menu item of the home screen opens its screen.</summary>
        [Fact]
        public void HomePanelsAndMenuItemsOpenTheirScreens()
        {
            string home = m_device.Phone.Send("screen");
            var items = new[]
            {
                new[] { "tap " + PhoneSession.Panel(home, "Jobs"), "== DiaryDayActivity" },
                new[] { "tap " + PhoneSession.Panel(home, "Messages"), "== MessagesList" },
                new[] { "tap Stock", "== StockOptions" },
                new[] { "tap One Office Stock", "== Options" },
                new[] { "tap Protection", "== ProtectionOptions" },
                new[] { "tap Document Library", "== PortalData" },
                new[] { "tap Daily Records", "toast: There are no Daily Records to process at the moment." },
                new[] { "menu Jobs\nmenu New Job", "== SelectNewJob" },
                new[] { "menu Jobs\nmenu Activities", "== ActivitiesList" },
                new[] { "menu Arrive home", "== TravelHomeActivity" },
                new[] { "menu About", "== AboutActivity" },
                new[] { "menu Support\nmenu System status", "== SystemStatus" },
                new[] { "menu Support\nmenu Events log", "== EventsLog" },
                new[] { "menu Reset\nmenu All data", "== AdminCode" },
            };
            foreach (string[] item in items)
            {
                string screen = "";
                foreach (string command in item[0].Split('\n'))
                {
                    screen = m_device.Phone.Send(command);
                }
                Assert.True(screen.Contains(item[1]), item[0] + " -> " + screen);
                m_device.Phone.Home();
            }
        }

        /// <summary>Log out runs its chain (arrive home with the mileage, stop protection, "Connect Stopped" to the server) and ends on the log-in screen; log in again.</summary>
        [Fact]
        public void LogOutRunsItsChainAndEndsOnTheLogInScreen()
        {
            m_device.Phone.Send("menu Arrive home");
            m_device.Phone.Send("tap a_travelHome_b_main");
            m_device.Phone.Send("type a_mileage_et_vehicle VAN1");
            m_device.Phone.Send("type a_mileage_et_mileage 1000");
            Assert.Contains("a_travelHome_b_main: Button 'Arrived'", m_device.Phone.Send("tap a_mileage_b_ok"));
            m_device.Phone.Home();
            m_device.Phone.Send("tap Protection");
            m_device.Phone.Send("tap Leave Home");
            m_device.Phone.Home();

            int log = m_device.Server.Log.Length;
            m_device.Phone.Send("tap Log out");
            string screen = m_device.Phone.Send("dialog Yes");
            Assert.Contains("dialog: Arrive Home", screen);
            screen = m_device.Phone.Send("dialog Yes");
            Assert.Equal("MileageActivity", PhoneSession.Activity(screen));
            m_device.Phone.Send("type a_mileage_et_mileage 1020");
            screen = m_device.Phone.Send("tap a_mileage_b_ok");
            Assert.Equal("ProtectionStopOnClose", PhoneSession.Activity(screen));
            m_device.Phone.Send("tap ProtectionStopOnClose_okButton");
            screen = m_device.Phone.WaitFor("== LogInActivity");
            Assert.Contains("UserName: TextView 'Alice Archer'", screen);
            m_device.Server.WaitForLog("alice userprotection|stop|| -> ok", log);
            Assert.Contains("<event>Connect Stopped</event>", m_device.Server.Store("received"));

            log = m_device.Server.Log.Length;
            m_device.Phone.Send("tap imageViewLogIn");
            m_device.Phone.WaitForHome();
            m_device.Server.WaitForLog("alice admin|synchronise", log, 60);
            m_device.Phone.WaitUntilSynced();
        }

        /// <summary>Sync, Verify Jobs and Refresh data from the home menu reach the server.</summary>
        [Fact]
        public void SyncVerifyJobsAndRefreshDataReachTheServer()
        {
            // Each step waits for the sync it started to end, as a sync asked for while one runs waits for the next timed one.
            m_device.Phone.WaitUntilSynced();
            int log = m_device.Server.Log.Length;
            m_device.Phone.Send("menu Sync");
            m_device.Server.WaitForLog("alice admin|synchronise|| -> ok", log);
            m_device.Phone.WaitUntilSynced();

            log = m_device.Server.Log.Length;
            m_device.Phone.Send("menu Support");
            string screen = m_device.Phone.Send("menu Verify Jobs");
            Assert.Contains("toast: Job verification message has been sent to the server.", screen);
            m_device.Server.WaitForLog("alice admin|joblist||", log);
            m_device.Phone.WaitUntilSynced();

            log = m_device.Server.Log.Length;
            m_device.Phone.Send("menu Reset");
            m_device.Phone.Send("menu Refresh data");
            m_device.Server.WaitForLog("alice admin|ntsddata|all| -> ok", log);
            m_device.Phone.WaitUntilSynced();
        }

        private static void ForceSessions(string aCompanyFile)
        {
            string text = File.ReadAllText(aCompanyFile);
            text = text.Replace("  </settings>", "    <group name=\"UserSession\">\n      <LogInForced type=\"Boolean\">Y</LogInForced>\n" +
                                                 "      <LogOutForced type=\"Boolean\">Y</LogOutForced>\n    </group>\n  </settings>");
            File.WriteAllText(aCompanyFile, text);
        }
    }
}
