using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Aldator.Tests.Jobs
{
    /// <summary>
    /// Jobs on the device from the home screen: lock screen, about and
    /// demo help; diagnostics and the resets behind the admin code; battery optimisation and the
    /// new version prompt; the background work (server sync, GPS readings, forced log-off).
    /// The TestGridLayout screen has no test: nothing in the program reaches it.
    /// </summary>
    public class SupportAndBackgroundTests : IClassFixture<DeviceFixture>
    {
        private const string APP_FOLDER = "sdcard/Aldator/Connect For Android";
        private readonly DeviceFixture m_device;

        public SupportAndBackgroundTests(DeviceFixture aDevice)
        {
            m_device = aDevice;
            m_device.Phone.Home();
        }

        /// <summary>The lock screen from the menu stays after one tap and unlocks on a second one; About shows the account.</summary>
        [Fact]
        public void LockScreenUnlocksOnADoubleTapAndAboutShowsTheAccount()
        {
            string screen = m_device.Phone.Send("menu Lock screen");
            Assert.Equal("LockScreen", PhoneSession.Activity(screen));
            screen = m_device.Phone.Send("tap unlockImageView");
            Assert.Contains("toast: Double click to unlock screen", screen);
            Assert.Equal("LockScreen", PhoneSession.Activity(screen));
            screen = m_device.Phone.Send("tap unlockImageView");
            Assert.True(PhoneSession.IsHome(screen), screen);

            screen = m_device.Phone.Send("menu About");
            Assert.Equal("AboutActivity", PhoneSession.Activity(screen));
            Assert.Contains("companyText: TextView 'Acme Heating Ltd'", screen);
            Assert.Contains("userID: TextView 'alice'", screen);
            Assert.Contains("connectServerPort: TextView '" + m_device.Server.Port + "'", screen);
        }

        /// <summary>A demo user is shown the demo help once at start and again from the Demo panel.</summary>
        [Fact]
        public void DemoUserSeesTheDemoHelp()
        {
            string folder = CopyOfThePhone(true);
            try
            {
                using (var phone = new PhoneSession(m_device.Server, folder))
                {
                    phone.WaitFor("== SimpleHTMLViewer \"Introduction\"", 90);
                    phone.Send("back");
                    phone.WaitForHome();
                    string screen = phone.Send("tap Demo");
                    Assert.Contains("== SimpleHTMLViewer \"Introduction\"", screen);
                }
            }
            finally
            {
                BuiltPrograms.DeleteFolder(folder);
            }
        }

        /// <summary>A queued message shows in System status and is deleted only once the admin code is right.</summary>
        [Fact]
        public void SystemStatusDeletesAQueuedMessageAfterTheAdminCode()
        {
            // A sync now puts the next timed one two minutes away, so the queued alert waits.
            m_device.Sync();
            int log = m_device.Server.Log.Length;
            m_device.Phone.Send("menu Support");
            m_device.Phone.Send("menu Send log");
            m_device.Phone.SendAndWaitFor("dialog Yes", "toast: All log files were sent to the server");
            m_device.Server.WaitForLog("alice sendfile ALL_", log);

            m_device.Phone.Send("menu Support");
            m_device.Phone.Send("menu System status");
            string screen = m_device.Phone.Send("tap Messages");
            int rows = Rows(screen, "ADMIN|ERRORREPORT");
            Assert.Contains("[0] ADMIN|ERRORREPORT", screen);
            m_device.Phone.Send("longtap support_SystemStatus_messages_list 0");
            m_device.Phone.Send("menu Delete");
            screen = m_device.Phone.Send("dialog Yes");
            Assert.Equal("AdminCode", PhoneSession.Activity(screen));
            m_device.Phone.Send("type editText wrong");
            screen = m_device.Phone.Send("tap imageView1");
            Assert.Contains("textView1: TextView 'Incorrect admin code. Please try again:'", screen);
            m_device.Phone.Send("type editText " + DeviceFixture.AdminCode());
            screen = m_device.Phone.Send("tap imageView1");
            Assert.Contains("toast: Message deleted", screen);
            Assert.Equal("SystemStatus", PhoneSession.Activity(screen));
            Assert.Equal(rows - 1, Rows(screen, "ADMIN|ERRORREPORT"));
        }

        /// <summary>A log chosen by date goes through the file queue; the system database and the Android log reach the server.</summary>
        [Fact]
        public void LogsDatabaseAndAndroidLogReachTheServer()
        {
            m_device.Phone.WaitUntilSynced();
            int log = m_device.Server.Log.Length;
            m_device.Phone.Send("menu Support");
            m_device.Phone.Send("menu Send log");
            string screen = m_device.Phone.Send("dialog No");
            Assert.Equal("ChooseLogDateToSend", PhoneSession.Activity(screen));
            Assert.Contains("[0] " + DateTime.Today.ToString("dd/MM/yyyy"), screen);
            m_device.Phone.Send("pick list 0");
            screen = m_device.Phone.Send("dialog Yes");
            Assert.Contains("toast: log Files will be sent at the next sync", screen);
            m_device.Server.WaitForLog("alice sendfile ALL_", log);
            m_device.Phone.Home();
            m_device.Phone.WaitUntilSynced();

            log = m_device.Server.Log.Length;
            m_device.Phone.Send("menu Support");
            // The database is copied on a thread of its own; its toast comes after the menu's screen.
            m_device.Phone.SendAndWaitFor("menu Send database", "toast: The database will be sent to the server at the next synchronisation");
            m_device.Server.WaitForLog("alice sendfile system.db", log);
            // Queued in filequeue as compressed, and sent so.
            Assert.Matches("name=\"system.db\" [^>]*compressed=\"Y\"", m_device.Server.Store("files"));
            m_device.Phone.WaitUntilSynced();

            log = m_device.Server.Log.Length;
            m_device.Phone.Send("menu Support");
            m_device.Phone.SendAndWaitFor("menu Send Android log", "toast: All Crash Dump files were sent to the server");
            Assert.Matches("alice sendfile [0-9_]+\\.txt\\.zip -> kept", m_device.Server.WaitForLog(".txt.zip", log));
        }

        /// <summary>A reset left at the admin code does nothing; with the code, templates, jobs and company databases are fetched again.</summary>
        [Fact]
        public void ResetsRunOnlyAfterTheAdminCode()
        {
            m_device.Phone.WaitUntilSynced();
            m_device.Phone.Send("menu Reset");
            string screen = m_device.Phone.Send("menu Templates");
            Assert.Contains("prompt: TextView 'Reset Templates?'", screen);
            screen = m_device.Phone.Send("back");
            Assert.True(PhoneSession.IsHome(screen), screen);
            Assert.DoesNotContain("toast:", screen);

            int log = m_device.Server.Log.Length;
            ResetWithTheAdminCode("Templates", "Templates will be reset at the next synchronisation.");
            string sent = m_device.Server.WaitForLog("alice admin|templates|all| job 0 -> ok", log);
            Assert.DoesNotContain("jobs|reset", sent);
            m_device.Phone.WaitUntilSynced();

            log = m_device.Server.Log.Length;
            ResetWithTheAdminCode("Jobs", "Finished resetting jobs");
            m_device.Server.WaitForLog("alice jobs|reset|| -> ok", log);
            m_device.Phone.WaitUntilSynced();

            log = m_device.Server.Log.Length;
            ResetWithTheAdminCode("Company databases", "The company databases were reset successfully.");
            string database = Regex.Match(m_device.Server.Store("company"), "<companydbs>\\s*<db name=\"([^\"]+)\"").Groups[1].Value;
            m_device.Server.WaitForLog("(" + database + ".db) -> ", log);
        }

        /// <summary>Reset > All data with the admin code wipes the device back to first-time set-up.</summary>
        [Fact]
        public void CompleteResetWipesTheDevice()
        {
            string folder = CopyOfThePhone(false);
            try
            {
                using (var phone = new PhoneSession(m_device.Server, folder))
                {
                    phone.WaitForHome();
                    phone.Send("menu Reset");
                    phone.Send("menu All data");
                    phone.Send("type editText " + DeviceFixture.AdminCode());
                    phone.Send("tap imageView1");
                    string screen = phone.WaitFor("UserName: TextView 'Please tap here to set up'", 60);
                    Assert.Equal("LogInActivity", PhoneSession.Activity(screen));
                    Assert.Empty(Directory.GetFiles(Path.Combine(folder, APP_FOLDER, "Database")));
                }
            }
            finally
            {
                BuiltPrograms.DeleteFolder(folder);
            }
        }

        /// <summary>The crash dump of a real crash (a long press on System status's empty Files list) opens the crash report at the next start; Send sends it to the server.</summary>
        [Fact]
        public void CrashDumpIsReportedAtTheNextStart()
        {
            m_device.Sync();
            m_device.Phone.Send("menu Support");
            m_device.Phone.Send("menu System status");
            Assert.Contains("No files waiting", m_device.Phone.Send("tap Files"));
            Assert.Contains("crash: System.NullReferenceException", m_device.Phone.Send("longtap support_SystemStatus_files_list 10,10"));
            string dumps = Path.Combine(m_device.Phone.PhoneFolder, APP_FOLDER, "Crash_Dump");
            string name = Path.GetFileName(Directory.GetFiles(dumps)[0]);
            DateTime crashed = DateTime.ParseExact(name, "H_m_s_d_M_yyyy'.txt'", null);

            int log = m_device.Server.Log.Length;
            m_device.Phone.Restart();
            string screen = m_device.Phone.WaitFor("== AddCrashDumpDetails", 90);
            Assert.Contains("TV_Counter: TextView 'Crash Dump 1 of 1'", screen);
            Assert.Contains("Connect Mobile crashed at " + crashed.ToString("dd/MMM/yyyy HH:mm"), screen);
            m_device.Phone.Send("tap Btn_Send");
            screen = m_device.Phone.Send("dialog Yes");
            Assert.Equal("StartScreen", PhoneSession.Activity(screen));
            m_device.Server.WaitForLog("alice sendfile " + name + ".zip -> kept", log);
            m_device.Phone.WaitForHome();
            m_device.Phone.WaitUntilSynced();
        }

        /// <summary>The battery optimisation panel asks Android to whitelist the app; once allowed, the panel goes.</summary>
        [Fact]
        public void DozeWhitelistingRemovesTheSettingPanel()
        {
            const string PANEL = "System setting change required";
            if (!m_device.Phone.Send("screen").Contains(PANEL))
            {
                return; // allowed already in this run
            }
            m_device.Phone.Send("tap " + PANEL);
            string screen = m_device.Phone.Send("tap dozeOkbtn");
            Assert.Contains("== another app: Intent { act=android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS dat=package:com.aldator.connectmobile }", screen);
            screen = m_device.Phone.Send("dialog Allow");
            Assert.Contains("toast: The system change has been saved.", screen);
            Assert.True(PhoneSession.IsHome(screen), screen);
            Assert.DoesNotContain(PANEL, screen);
        }

        /// <summary>A newer app version named by the server shows the New version panel, which opens the store listing.</summary>
        [Fact]
        public void NewVersionPanelOpensTheStoreListing()
        {
            const string PANEL = "New version available";
            string version = Regex.Match(m_device.Phone.Send("menu About"), "versionText: TextView '([^']+)'").Groups[1].Value;
            m_device.Phone.Home();
            try
            {
                m_device.Server.ChangeStore("company", company => company.SetElementValue("latestappversion", "99.0.0.0"));
                string screen = SyncAndReopenHome();
                Assert.Contains(PANEL, screen);
                screen = m_device.Phone.Send("tap " + PANEL);
                Assert.Contains("== another app: Intent { act=android.intent.action.VIEW dat=market://details?id=com.aldator.connectmobile }", screen);
                m_device.Phone.Send("back");

                // The server names this version as the latest again: the panel goes.
                m_device.Server.ChangeStore("company", company => company.SetElementValue("latestappversion", version));
                screen = SyncAndReopenHome();
                Assert.DoesNotContain(PANEL, screen);
            }
            finally
            {
                m_device.Server.ChangeStore("company", company => company.SetElementValue("latestappversion", null));
            }
        }

        /// <summary>The GPS timer procedure keeps the phone's position once a minute and the background sync sends it.
        /// (The jobs the sync brings, moves and takes away are NotificationsTimeRecordingAndMessagesTests' job notifications test.)</summary>
        [Fact]
        public void GPSReadingsGoWithTheSync()
        {
            DateTime end = DateTime.UtcNow.AddSeconds(150);
            m_device.Phone.Send("gps 53.8008 -1.5491");
            do
            {
                m_device.Phone.Send("wait 10000");
                m_device.Sync();
            }
            while (!m_device.Server.Store("received").Contains(",53.800800,-1.549100,") && DateTime.UtcNow < end);
            Assert.Contains(",53.800800,-1.549100,", m_device.Server.Store("received"));
        }

        /// <summary>A low battery on the charger is left alone; off the charger it forces a log-off; log in again.</summary>
        [Fact]
        public void LowBatteryOffTheChargerForcesLogOff()
        {
            m_device.Phone.WaitUntilSynced();
            m_device.Phone.Send("battery 3 ac");
            string screen = m_device.Phone.Send("wait 2000");
            Assert.True(PhoneSession.IsHome(screen), screen);

            try
            {
                m_device.Phone.Send("battery 3");
                screen = m_device.Phone.WaitFor("== LogInActivity");
                Assert.Contains("LogOutMessage: TextView 'You were logged out because the battery level was too low'", screen);
            }
            finally
            {
                m_device.Phone.Send("battery 100 ac");
            }
            int log = m_device.Server.Log.Length;
            m_device.Phone.Send("tap imageViewLogIn");
            m_device.Phone.WaitForHome();
            m_device.Server.WaitForLog("alice admin|synchronise", log, 60);
            m_device.Phone.WaitUntilSynced();
        }

        /// <summary>A Reset menu item with today's admin code typed in, up to the toast it ends with.</summary>
        private void ResetWithTheAdminCode(string aItem, string aToast)
        {
            m_device.Phone.Send("menu Reset");
            m_device.Phone.Send("menu " + aItem);
            m_device.Phone.Send("type editText " + DeviceFixture.AdminCode());
            m_device.Phone.SendAndWaitFor("tap imageView1", "toast: " + aToast);
        }

        /// <summary>Sync, then open and leave another screen so the home screen lays its panels out again.</summary>
        private string SyncAndReopenHome()
        {
            m_device.Sync();
            m_device.Phone.Send("menu About");
            return m_device.Phone.Home();
        }

        /// <summary>A copy of the logged-in phone under a device id of its own, as a demo user if asked.</summary>
        private string CopyOfThePhone(bool aDemo)
        {
            string folder = BuiltPrograms.NewFolder("phone6");
            CopyFolder(m_device.Phone.PhoneFolder, folder);
            File.Delete(Path.Combine(folder, "system", "android_id"));
            if (aDemo)
            {
                string prefs = Path.Combine(folder, "shared_prefs", "CMFORANDROID_PREFERENCES.xml");
                File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("<boolean value=\"false\" name=\"IsDemo\" />", "<boolean value=\"true\" name=\"IsDemo\" />"));
            }
            return folder;
        }

        private static void CopyFolder(string aFrom, string aTo)
        {
            Directory.CreateDirectory(aTo);
            foreach (string file in Directory.GetFiles(aFrom))
            {
                File.Copy(file, Path.Combine(aTo, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(aFrom))
            {
                CopyFolder(folder, Path.Combine(aTo, Path.GetFileName(folder)));
            }
        }

        /// <summary>The number of rows of the list on the screen that start with aText (the timers may queue other messages meanwhile).</summary>
        private static int Rows(string aScreen, string aText)
        {
            return Regex.Matches(aScreen, "^\\s+\\[\\d+\\] " + Regex.Escape(aText), RegexOptions.Multiline).Count;
        }
    }
}
