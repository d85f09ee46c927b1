using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Mono.Data.Sqlite;
using Xunit;

namespace Aldator.Tests.Jobs
{
    /// <summary>
    /// Jobs on the device from the home screen: van stock (order, pick up,
    /// unused parts and returns, stock take, reset), One Office Stock, the panic alarm, lone-worker
    /// protection and the document library. Depot transfer is tested from the Transfer panel,
    /// which shows because the sample store's depot is a "Stores" location sent with the user's van.
    /// </summary>
    public class StockPanicProtectionAndDocumentsTests : IClassFixture<DeviceFixture>
    {
        private readonly DeviceFixture m_device;

        public StockPanicProtectionAndDocumentsTests(DeviceFixture aDevice)
        {
            m_device = aDevice;
            m_device.Phone.Home();
            // A sync asked for while one runs waits for the next timed one.
            m_device.Phone.WaitUntilSynced();
        }

        /// <summary>
        /// A part looked up and ordered from the Stock panel goes to the office as
        /// STOCK|ORDER|NEW; once the office has processed it, it is picked up with a GRN
        /// (STOCK|ORDER|COLLECTED) and is in the van.
        /// </summary>
        [Fact]
        public void OrderedPartIsSent()
        {
            m_device.Phone.Send("tap Stock");
            m_device.Phone.Send("tap Order");
            string screen = m_device.Phone.Send("menu New");
            Assert.Equal("PartLookUp", PhoneSession.Activity(screen));
            m_device.Phone.Send("type txt_filter pump");
            screen = m_device.Phone.Send("tap search_image");
            m_device.Phone.Send("pick List " + Row(screen, "PUMP01"));
            m_device.Phone.Send("tap button_PartWarrantyClaim_Plus");
            screen = m_device.Phone.Send("tap button_ok");
            Assert.Contains("PUMP01 | Circulating pump 15-60 | Not yet ordered: 1.0", screen);

            int log = m_device.Server.Log.Length;
            m_device.Phone.Send("tap confirmButton");
            ServerLogs("alice stock|order|new|", log);
            Match order = Regex.Match(m_device.Server.Store("stock"), "<orderline orderno=\"(\\d+)\" lineno=\"\\d+\" lineid=\"([0-9a-f]{32})\" code=\"PUMP01\" qty=\"1\" jobid=\"0\" user=\"alice\"");
            Assert.True(order.Success);

            // The office gives the order a pick-up place; after a sync it is collected with a GRN into the van.
            m_device.Server.ChangeStore("stock", stock =>
            {
                XElement line = stock.Element("orders").Elements("orderline").Single(o => (string)o.Attribute("lineid") == order.Groups[2].Value);
                line.SetAttributeValue("collectionref", "DEPOT");
                line.SetAttributeValue("updateddt", DateTime.Now.AddSeconds(1).ToString("yyyy-MM-ddTHH:mm:ss"));
            });
            m_device.Phone.Home();
            m_device.Sync();
            double van = VanLevel("PUMP01");
            m_device.Phone.Send("tap Stock");
            screen = m_device.Phone.Send("tap Pick Up");
            m_device.Phone.Send("pick List " + Row(screen, "Order No: " + order.Groups[1].Value));
            screen = m_device.Phone.Send("tap confirmBtn");
            Assert.Equal("StockBeingCollected", PhoneSession.Activity(screen));
            m_device.Phone.Send("type EditTextGRN GRN-" + order.Groups[1].Value);
            // A quantity below 0 is refused, not collected.
            m_device.Phone.Send("type StockBeingCollectedQty -1");
            Assert.Contains("toast: Collected quantity for Circulating pump 15-60 must be greater than 0.", m_device.Phone.Send("tap StockBeingCollectedOKBtn"));
            m_device.Phone.Send("type StockBeingCollectedQty 1");
            m_device.Phone.Send("wait 3100");
            log = m_device.Server.Log.Length;
            m_device.Phone.Send("tap StockBeingCollectedOKBtn");
            ServerLogs("alice stock|order|collected|", log);
            Assert.Contains("lineid=\"" + order.Groups[2].Value + "\" code=\"PUMP01\" qty=\"1\" jobid=\"0\" user=\"alice\" status=\"collected\"", m_device.Server.Store("stock"));
            Assert.Matches("lineid=\"" + order.Groups[2].Value + "\"[^>]* collectionref=\"GRN-" + order.Groups[1].Value + "\"[^>]* collecteddt=\"\\d{4}-\\d\\d-\\d\\dT\\d\\d:\\d\\d:\\d\\d\"", m_device.Server.Store("stock"));
            Assert.Equal(van + 1, VanLevel("PUMP01"));
        }

        /// <summary>
        /// The office's order for job ACM-1002 is picked up with a GRN; the job is done
        /// without using it, so the part is unused: it is marked for return (STOCK|NOTUSED|ALLOCATED)
        /// and then returned to the supplier with the supplier's GRN (STOCK|NOTUSED|SETOUTCOME).
        /// </summary>
        [Fact]
        public void PickedUpPartNotUsedIsReturnedWithTheGrn()
        {
            m_device.Phone.Send("tap Stock");
            string screen = m_device.Phone.Send("tap Pick Up");
            m_device.Phone.Send("pick List " + Row(screen, "Order No: 5000"));
            screen = m_device.Phone.Send("tap confirmBtn");
            Assert.Equal("StockBeingCollected", PhoneSession.Activity(screen));
            m_device.Phone.Send("type EditTextGRN GRN-5000");
            int log = m_device.Server.Log.Length;
            m_device.Phone.Send("tap StockBeingCollectedOKBtn");
            ServerLogs("alice stock|order|collected|", log);
            m_device.Phone.Home();

            // The job the part was for is worked and done without using it.
            m_device.Phone.Send("tap " + PhoneSession.Panel(m_device.Phone.Screen, "Jobs"));
            screen = m_device.Phone.WaitFor("Repair ACM-1002");
            string block = Regex.Match(screen, "'([^']*Repair ACM-1002[^']*)'").Groups[1].Value;
            m_device.Phone.Send("tap " + block);
            m_device.Phone.WaitFor("Started Travelling (jobMenuItemCommand)");
            m_device.Phone.Send("menu Started Travelling");
            m_device.Phone.WaitFor("Arrived (jobMenuItemCommand)");
            // The job menu takes no second tap within a second of the last one.
            m_device.Phone.Send("wait 1500");
            m_device.Phone.Send("menu Arrived");
            m_device.Phone.WaitFor("Done (jobMenuItemCommand)");
            m_device.Phone.Send("wait 1500");
            log = m_device.Server.Log.Length;
            m_device.Phone.Send("menu Done");
            m_device.Phone.SendAndWaitFor("dialog Yes", "toast: Job sent");
            ServerLogs("alice job|done|", log);
            m_device.Phone.Home();

            m_device.Phone.Send("tap Stock");
            screen = m_device.Phone.Send("tap Unused");
            m_device.Phone.Send("pick List " + Row(screen, "PUMP01"));
            screen = m_device.Phone.Send("tap buttonQtyReturnPlus");
            Assert.Contains("editQtyReturn: EditText '1.00'", screen);
            log = m_device.Server.Log.Length;
            m_device.Phone.Send("menu Send");
            m_device.Phone.Send("back");
            screen = m_device.Phone.Send("tap Return");
            Assert.Equal("StockReturns", PhoneSession.Activity(screen));
            m_device.Phone.Send("pick List " + Row(screen, "PUMP01"));
            m_device.Phone.Send("type stockReturnsForSupplierTextBox RET-77");
            screen = m_device.Phone.Send("tap stockReturnReturnButton");
            Assert.DoesNotContain("PUMP01", screen);
            m_device.Phone.Home();
            m_device.Sync();
            ServerLogs("alice stock|notused|allocated|", log);
            ServerLogs("alice stock|notused|setoutcome|", log);
            Assert.Contains("<outcomeref>RET-77</outcomeref>", m_device.Server.Store("received"));
        }

        /// <summary>A part chosen from the Stock panel's Transfer is taken to the depot: STOCK|TRANSFER|DEPOTDROPOFF names the depot.</summary>
        [Fact]
        public void PartIsTransferredToTheDepot()
        {
            m_device.Phone.Send("tap Stock");
            string screen = m_device.Phone.Send("tap Transfer");
            Assert.Equal("PartLookUp", PhoneSession.Activity(screen));
            m_device.Phone.Send("pick List " + Row(screen, "VALV22"));
            m_device.Phone.Send("tap button_PartWarrantyClaim_Plus");
            screen = m_device.Phone.Send("tap button_ok");
            Assert.Contains("Please confirm you want to transfer 1.0 of 22mm isolating valve to a depot.", screen);
            // The only depot is chosen already.
            Assert.Contains("DepotSpinner: Spinner 'Leeds depot'", screen);

            m_device.Phone.Send("tap OkButton");
            // Transfer began a sync (fresh depot data); the drop-off's own sync must not fall within it.
            m_device.Phone.WaitUntilSynced();
            int log = m_device.Server.Log.Length;
            m_device.Phone.SendAndWaitFor("dialog Yes", "toast: The server has been informed of the transfer");
            ServerLogs("alice stock|transfer|depotdropoff|", log);
            Assert.Matches("<depot>DEPOT</depot>\\s*<code>VALV22</code>\\s*<supplier>HEATCO</supplier>\\s*<qty>1</qty>", m_device.Server.Store("received"));
            m_device.Phone.Home();
        }

        /// <summary>
        /// Depot Pick Up: bob collects the office's part for his job ACM-1004, then the job is
        /// given to alice; bob's "Stock To Transfer" notification opens the transfer screen, where he
        /// drops the part off at the depot (STOCK|TRANSFER|DROPOFF); alice's sync tells her it waits
        /// there (STOCK|TRANSFER|IN) and she collects it from Depot Pick Up (STOCK|TRANSFER|PICKUP).
        /// </summary>
        [Fact]
        public void StockOfAJobGivenToAnotherIsDroppedOffAndPickedUpAtTheDepot()
        {
            m_device.Server.ChangeStore("stock", stock => stock.Element("orders").Add(new XElement("orderline",
                new XAttribute("orderno", "5100"), new XAttribute("lineno", "1"), new XAttribute("lineid", ""), new XAttribute("code", "FILT01"),
                new XAttribute("qty", "1"), new XAttribute("jobid", "1004"), new XAttribute("user", "bob"), new XAttribute("status", "ordered"),
                new XAttribute("collectionref", "DEPOT"), new XAttribute("updateddt", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")))));
            using (var bob = new PhoneSession(m_device.Server))
            {
                bob.SetUpAndLogIn("bob");
                bob.Send("tap Stock");
                string screen = bob.Send("tap Pick Up");
                bob.Send("pick List " + Row(screen, "Order No: 5100"));
                bob.Send("tap confirmBtn");
                bob.Send("type EditTextGRN GRN-5100");
                int log = m_device.Server.Log.Length;
                bob.Send("tap StockBeingCollectedOKBtn");
                m_device.Server.WaitForLog("bob stock|order|collected|", log);
                bob.Home();
                bob.WaitUntilSynced();

                m_device.Server.ChangeStore("jobs", jobs => jobs.Elements("entry").Single(e => (string)e.Attribute("jobid") == "1004").SetAttributeValue("assignee", "alice"));
                bob.Send("menu Sync");
                bob.WaitFor("20: Stock To Transfer");
                screen = bob.Send("notification 20");
                Assert.Equal("StockTransfer", PhoneSession.Activity(screen));
                bob.Send("pick List " + Row(screen, "Job: ACM-1004 - Radiator leak"));
                bob.Send("tap okayButton");
                log = m_device.Server.Log.Length;
                bob.Send("dialog Yes");
                m_device.Server.WaitForLog("bob stock|transfer|dropoff| job 1004", log);
                bob.WaitUntilSynced();
            }

            m_device.Sync();
            m_device.Phone.WaitFor("Stock At Depot - Stock has been transferred to you.");
            m_device.Phone.Send("tap Stock");
            string pickUp = m_device.Phone.Send("tap Depot Pick Up");
            Assert.Contains("== StockTransfer \"Depot Pick Up\"", pickUp);
            pickUp = m_device.Phone.Send("pick List " + Row(pickUp, "Job: ACM-1004 - Radiator leak"));
            Assert.Contains("Order 5100\\n1 * Magnetic system filter", pickUp);
            m_device.Phone.Send("tap okayButton");
            int pickUpLog = m_device.Server.Log.Length;
            m_device.Phone.Send("dialog Yes");
            ServerLogs("alice stock|transfer|pickup| job 1004", pickUpLog);
            Assert.Matches("<transfer jobid=\"1004\" from=\"bob\" depot=\"DEPOT\" status=\"collected\"[^>]* to=\"alice\"", m_device.Server.Store("stock"));
            m_device.Phone.Home();
        }

        /// <summary>The stock take of the van is fetched, accepted, counted and sent signed.</summary>
        [Fact]
        public void StockTakeIsCountedAndSentSigned()
        {
            m_device.Phone.Send("tap Stock");
            m_device.Phone.Send("tap Stock Take");
            int log = m_device.Server.Log.Length;
            m_device.Phone.Send("tap Get");
            string screen = m_device.Phone.WaitFor("== StockTakeLocationActivity");
            m_device.Server.WaitForLog("alice stock|stocktake|check|", log);
            m_device.Phone.Send("pick List " + Row(screen, "VAN1"));
            m_device.Phone.Send("tap locationActivityButton");
            m_device.Phone.Send("dialog Yes");
            m_device.Phone.WaitFor("TextView 'Process'\n");
            ServerLogs("alice stock|stocktake|accept|", log);

            screen = m_device.Phone.Send("tap Process");
            Assert.Equal("StockTakeItems", PhoneSession.Activity(screen));
            m_device.Phone.Send("pick List " + Row(screen, "VALV22"));
            m_device.Phone.Send("tap stockTakeItemsPlusButton");
            screen = m_device.Phone.Send("tap stockTakeItemsPlusButton");
            // A count shows only what was counted.
            Assert.Contains("22mm isolating valve | VALV22 | Qty: 2", screen);

            m_device.Phone.Send("menu Finish");
            screen = m_device.Phone.Send("dialog Yes");
            Assert.Equal("GetSignature", PhoneSession.Activity(screen));
            Sign("SigneeTab_LinearLayoutMain");
            m_device.Phone.Send("tap SigneeTab_btnOk");
            m_device.Phone.Send("tap SigneeNameTab_tViewSuggestedName");
            m_device.Phone.Send("tap SigneeNameTab_btnGetSigneeNameFinish");
            ServerLogs("alice stock|stocktake|submit|", log);
            string received = m_device.Server.Store("received");
            Assert.Contains("mode=\"Count\"", received);
            Assert.Matches("<code>VALV22</code>\\s*<qty>2</qty>", received);
            Assert.Contains("filename=\"signature.jpg\"", received);
        }

        /// <summary>Reset Stock Data asks for the admin code, then fetches the stock data again (on a phone of its own: the reset clears the van's stock lines).</summary>
        [Fact]
        public void StockDataIsResetAfterTheAdminCode()
        {
            using (var phone = new PhoneSession(m_device.Server))
            {
                phone.SetUpAndLogIn("alice");
                phone.WaitUntilSynced();
                phone.Send("tap Stock");
                string screen = phone.Send("menu Reset Stock Data");
                Assert.Equal("AdminCode", PhoneSession.Activity(screen));
                phone.Send("type editText " + DeviceFixture.AdminCode());
                int log = m_device.Server.Log.Length;
                screen = phone.Send("tap imageView1");
                if (!screen.Contains("toast: Stock successfully updated."))
                {
                    phone.WaitFor("toast: Stock successfully updated.");
                }
                ServerLogs("alice admin|ntsddata|all|", log);
            }
        }

        /// <summary>
        /// A depot item reserved for the user (stock not used, outcome pendingtransfer) shows under Pick Up
        /// and is collected from the depot: STOCK|TRANSFER|DEPOTCOLLECT (on a phone of its own: the item ends in its van).
        /// </summary>
        [Fact]
        public void ReservedDepotItemIsCollected()
        {
            using (var phone = new PhoneSession(m_device.Server))
            {
                phone.SetUpAndLogIn("alice");
                phone.WaitUntilSynced();
                PhoneSql(phone.PhoneFolder, "INSERT INTO stocknotused (JobID, JobNo, JobDescription, OrderNo, LineNo, CollectionRef, ProductCode, ProductDescription, supplier, QtyNotUsed, QtyPickedUp, QtyKept, QtyScrapped, QtyToReturn, ClientID, outcome, location) " +
                                            "VALUES (0, '', '', '7100', 1, '', 'FILT01', 'Magnetic system filter', 'HEATCO', 0, 1, 0, 0, 0, 'd7100', 'pendingtransfer', 'DEPOT')");
                phone.Send("tap Stock");
                string screen = phone.Send("tap Pick Up");
                phone.Send("pick List " + Row(screen, "Reserved at depot Leeds depot | 1 * Magnetic system filter"));
                screen = phone.Send("tap confirmBtn");
                Assert.Contains("Please confirm that you are picking these 1 item up from Leeds depot", screen);
                int log = m_device.Server.Log.Length;
                screen = phone.Send("dialog Collecting Items");
                Assert.DoesNotContain("Reserved at depot", screen);
                m_device.Server.WaitForLog("alice stock|transfer|depotcollect|", log);
                Assert.Matches("<itemscollected>\\s*<clientid>d7100</clientid>", m_device.Server.Store("received"));
            }
        }

        /// <summary>
        /// One Office Stock: the office's return and receipt confirmed, a write-off asked for
        /// and its stock returned, and who holds a part.
        /// </summary>
        [Fact]
        public void OneOfficeStockWriteOffReturnReceiptAndAvailability()
        {
            string screen = m_device.Phone.Send("tap One Office Stock");
            int log = m_device.Server.Log.Length;
            m_device.Phone.Send("tap " + PhoneSession.Panel(screen, "Return"));
            m_device.Phone.Send("pick List 0");
            m_device.Phone.WaitFor("INHB1L");
            // A quantity over what the van holds is refused, also where decimals are allowed.
            m_device.Phone.WaitFor("Quantity available: ");
            Assert.DoesNotContain("5.0 item(s)", m_device.Phone.Send("type qtyEditText 5"));
            m_device.Phone.Send("menu Return all");
            screen = m_device.Phone.SendAndWaitFor("dialog Yes", "toast: All the items have been marked as returned");
            ServerLogs("alice oostock|return|confirm|", log);
            screen = m_device.Phone.WaitFor("== Options \"One Office Stock\"");

            m_device.Phone.Send("tap " + PhoneSession.Panel(screen, "Confirm Receipt"));
            m_device.Phone.Send("pick List 0");
            m_device.Phone.Send("menu Confirm all");
            m_device.Phone.SendAndWaitFor("dialog Yes", "toast: All the items have been marked as picked up");
            ServerLogs("alice oostock|receipt|confirm|", log);
            m_device.Phone.WaitFor("== Options \"One Office Stock\"");

            m_device.Phone.Send("tap Write Off");
            m_device.Phone.Send("menu Add");
            screen = m_device.Phone.Send("screen");
            int held = int.Parse(Regex.Match(screen, "VALV22 \\(V\\) (\\d+) available").Groups[1].Value);
            m_device.Phone.Send("pick List " + Row(screen, "VALV22"));
            m_device.Phone.Send("tap button_ok");
            m_device.Phone.Send("tap QtyPlusButton");
            m_device.Phone.Send("tap MisuseAbuseN");
            screen = m_device.Phone.Send("tap confirmQty");
            Assert.Contains("VALV22 | 22mm isolating valve | 1.0 awaiting write off request", screen);
            m_device.Phone.Send("menu Send");
            m_device.Phone.Send("dialog Yes");
            ServerLogs("alice oostock|writeoff|request|", log);
            m_device.Phone.Send("back");
            // The office answers the write-off with the stock to return, listed under Return.
            m_device.Phone.WaitFor("TextView 'Return (1)'");
            m_device.Phone.Send("tap Return (1)");
            m_device.Phone.Send("pick List 0");
            m_device.Phone.WaitFor("VALV22");
            m_device.Phone.Send("menu Return all");
            m_device.Phone.SendAndWaitFor("dialog Yes", "toast: All the items have been marked as returned");
            ServerLogs("alice oostock|writeoff|confirm|", log);
            m_device.Phone.WaitFor("== Options \"One Office Stock\"");
            // The valve written off has left the levels, and no pending change is left for it.
            Assert.Matches(new Regex("\\(VALV22\\) \\| " + (held - 1) + "\\.0 present\\r?$", RegexOptions.Multiline), m_device.Phone.Send("menu View Levels"));
            m_device.Phone.Send("back");
            m_device.Phone.Send("tap Write Off");
            Assert.Contains("VALV22 (V) " + (held - 1) + " available", m_device.Phone.Send("menu Add"));
            m_device.Phone.Send("back");
            m_device.Phone.Send("back");

            screen = m_device.Phone.SendAndWaitFor("tap Check Availability", "== PartLookUp");
            m_device.Phone.Send("pick List " + Row(screen, "PUMP01"));
            m_device.Phone.Send("tap button_PartWarrantyClaim_Plus");
            m_device.Phone.Send("tap button_ok");
            screen = m_device.Phone.WaitFor("toast: 1 user(s) have the required quantity of this item");
            Assert.Contains("Bob Baker (bob) | 1.0 available", screen);
        }

        /// <summary>
        /// Bob offers alice a part (Transfer Out); alice's sync brings the offer, she confirms it
        /// (Transfer In), and bob's offer ends. With a server before 1.1.5.34, bob's Transfer of a
        /// part from alice moves it between the vans.
        /// </summary>
        [Fact]
        public void OneOfficeStockTransferBetweenTwoVans()
        {
            using (var bob = new PhoneSession(m_device.Server))
            {
                bob.SetUpAndLogIn("bob");
                bob.Send("tap One Office Stock");
                bob.Send("tap Transfer Out");
                string screen = bob.Send("tap StockDonateGetPartButton");
                bob.Send("pick List " + Row(screen, "VALV22"));
                bob.Send("tap button_PartWarrantyClaim_Plus");
                bob.Send("tap button_ok");
                bob.Send("pick StockDonateAssignedUserSelectSpinner 1");
                screen = bob.Send("tap StockDonateOkButton");
                Assert.Contains("to Alice Archer", screen);
                int log = m_device.Server.Log.Length;
                // Cancelled while the offer is on its way (the server held, as a slow network holds
                // the reply), the offer stays until its ID is back, as an abort needs it.
                Signal(m_device.Server, "STOP");
                bob.Send("dialog Yes");
                bob.Send("wait 1000");
                bob.Send("tap StockDonateOkButton");
                screen = bob.Send("dialog Yes");
                Signal(m_device.Server, "CONT");
                Assert.Contains("toast: The request is being sent to the server. Please try again in a moment.", screen);
                ServerLogs("bob oostock|availability|donate|", log);
                bob.WaitFor("You have until");

                m_device.Phone.Send("tap One Office Stock");
                m_device.Phone.Send("menu Synchronise");
                screen = m_device.Phone.WaitFor("'Transfer In'");
                Assert.Contains("Stock To Pick Up - 1 of 22mm isolating valve are ready to pick up from Bob Baker", screen);
                string levels = m_device.Phone.Send("menu View Levels");
                m_device.Phone.Send("back");
                int valves = int.Parse(Regex.Match(levels, "\\(VALV22\\) \\| (\\d+)\\.0 present").Groups[1].Value);
                // A receipt whose message cannot be queued leaves the level as it was, to be confirmed again.
                PhoneSql(m_device.Phone.PhoneFolder, "CREATE TRIGGER fullqueue BEFORE INSERT ON queue WHEN NEW.description = 'OOStock Received' BEGIN SELECT RAISE(ABORT, 'disk full'); END");
                m_device.Phone.Send("tap Transfer In");
                Assert.Contains("toast: A problem occurred - please contact support", m_device.Phone.Send("tap StockReceiveOkButton"));
                PhoneSql(m_device.Phone.PhoneFolder, "DROP TRIGGER fullqueue");
                screen = m_device.Phone.Send("tap Transfer In");
                Assert.Contains("Please confirm that you have received 1 of 22mm isolating valve from Bob Baker", screen);
                m_device.Phone.SendAndWaitFor("tap StockReceiveOkButton", "toast: The item has been marked as received");
                Assert.Contains("(VALV22) | " + (valves + 1) + ".0 present", m_device.Phone.Send("menu View Levels"));
                m_device.Phone.Send("back");
                m_device.Phone.Home();
                m_device.Sync();
                ServerLogs("alice oostock|availability|received|", log);

                bob.Send("back");
                bob.Send("menu Synchronise");
                bob.WaitFor("toast: The stock transfer of 22mm isolating valve has been completed");

                // Reset Data, after the admin code, fetches the levels the office holds now.
                m_device.Server.ChangeStore("stock", stock => stock.Element("levels").Add(new XElement("level",
                    new XAttribute("location", "VAN2"), new XAttribute("code", "INHB1L"), new XAttribute("qty", "5"))));
                bob.Send("menu Reset Data");
                log = m_device.Server.Log.Length;
                Assert.Equal("AdminCode", PhoneSession.Activity(bob.Send("dialog Yes")));
                bob.Send("type editText " + DeviceFixture.AdminCode());
                bob.Send("tap imageView1");
                m_device.Server.WaitForLog("bob oostock|data|init|", log);
                bob.WaitUntilSynced();
                Assert.Contains("(INHB1L) | 5.0 present", bob.Send("menu View Levels"));
                bob.Send("back");
                bob.Home();
            }

            // Before 1.1.5.34, Transfer records a part bob took from alice in person; it moves between the vans,
            // and alice's phone lowers her level once, from the reply to her next stock poll.
            string company = null;
            using (var server = new ServerProcess(sample => File.WriteAllText(company = Path.Combine(sample, "company.xml"), File.ReadAllText(company).Replace("1.1.5.40", "1.1.5.33"))))
            using (var alice = new PhoneSession(server))
            using (var bob = new PhoneSession(server))
            {
                alice.SetUpAndLogIn("alice");
                bob.SetUpAndLogIn("bob");
                bob.Send("tap One Office Stock");
                bob.Send("tap Transfer");
                string screen = bob.Send("tap getPartButton");
                bob.Send("pick List " + Row(screen, "VALV22"));
                bob.Send("tap button_PartWarrantyClaim_Plus");
                bob.Send("tap button_ok");
                bob.Send("pick usersSpinner 1");
                screen = bob.Send("tap okButton");
                Assert.Contains("Please confirm you are picking up 1 of 22mm isolating valve from Alice Archer", screen);
                bob.Send("dialog Yes");
                server.WaitForLog("bob oostock|availability|transfer|", 0);
                bob.WaitUntilSynced();
                Assert.Contains("<level location=\"VAN1\" code=\"VALV22\" qty=\"7\"", server.Store("stock"));
                Assert.Contains("<level location=\"VAN2\" code=\"VALV22\" qty=\"5\"", server.Store("stock"));
                alice.Send("tap One Office Stock");
                for (int i = 0; i < 2; i++)
                {
                    int log = server.Log.Length;
                    alice.Send("menu Synchronise");
                    server.WaitForLog("alice oostock|receipt|request|", log);
                    alice.WaitUntilSynced();
                    Assert.Contains("(VALV22) | 7.0 present", alice.Send("menu View Levels"));
                    alice.Send("back");
                }
            }
        }

        /// <summary>Shaking the phone, or pressing its power button five times quickly, opens the panic screen; a double tap sends the alarm.</summary>
        [Fact]
        public void ShakeOrPowerButtonRaisesThePanicAlarm()
        {
            m_device.Phone.Send("shake");
            m_device.Phone.WaitFor("== PanicActivity", 20);
            int log = m_device.Server.Log.Length;
            m_device.Phone.Send("tap panicSendButton");
            m_device.Phone.Send("tap panicSendButton");
            m_device.Phone.WaitFor("panicSendButton: Button 'Panic message sent successfully'");
            ServerLogs("alice PANIC", log);
            LeavePanic();

            for (int i = 0; i < 5; i++)
            {
                m_device.Phone.Send("power");
            }
            m_device.Phone.WaitFor("== PanicActivity", 10);
            LeavePanic();
        }

        /// <summary>Protection follows the journey; a forced alert opens "Are you OK?", answered with a double tap; arriving home stops it.</summary>
        [Fact]
        public void ProtectionAlertIsAnswered()
        {
            m_device.Phone.Send("tap Protection");
            int log = m_device.Server.Log.Length;
            string screen = m_device.Phone.Send("tap Leave Home");
            Assert.Contains("Protected (Travel)", screen);
            ServerLogs("alice userprotection|mode|travel|", log);

            m_device.Phone.Send("tap Force");
            screen = m_device.Phone.WaitFor("== ProtectionOK", 20);
            m_device.Phone.Send("doubletap ProtectionOK_okButton");
            m_device.Phone.WaitFor("== ProtectionOptions");
            ServerLogs("alice userprotection|ok|travel|", log);

            screen = m_device.Phone.Send("tap Arrive Home");
            Assert.Contains("ProtectionOptions_textView: TextView 'Unprotected'", screen);
            ServerLogs("alice userprotection|stop|", log);
        }

        /// <summary>The document library lists the office's folders and files, downloads a file and hands it to a viewer; search finds it too.</summary>
        [Fact]
        public void DocumentLibraryOpensAFile()
        {
            // The company's portal certificate, installed on the phone as companies do.
            string certificates = Path.Combine(m_device.Phone.PhoneFolder, "system", "cacerts");
            Directory.CreateDirectory(certificates);
            File.Copy(Path.Combine(m_device.Server.StoreFolder, "portal.cer"), Path.Combine(certificates, "portal.cer"), true);

            m_device.Phone.Send("tap Document Library");
            string screen = m_device.Phone.WaitFor("OfficeContacts.txt");
            m_device.Phone.Send("pick List " + Row(screen, "Safety"));
            screen = m_device.Phone.WaitFor("GasSafetyChecklist.txt");
            m_device.Phone.Send("pick List " + Row(screen, "GasSafetyChecklist.txt"));
            m_device.Phone.Send("dialog Yes");
            screen = m_device.Phone.WaitFor("opens another app for Intent { act=android.intent.action.VIEW", 20);
            Assert.Contains("DocPortal/1_GasSafetyChecklist.txt typ=text/plain", screen);
            m_device.Phone.Send("back");

            m_device.Phone.Send("menu Search");
            m_device.Phone.Send("type searchEditText gas");
            screen = m_device.Phone.Send("tap searchImageView");
            Assert.Contains("GasSafetyChecklist.txt", screen);
        }

        /// <summary>
        /// Waits for the server's log to show the request, then for that sync to end: a message
        /// queued while a sync runs goes only with the next timed sync.
        /// </summary>
        private void ServerLogs(string aText, int aFrom, int aSeconds = 120)
        {
            m_device.Server.WaitForLog(aText, aFrom, aSeconds);
            m_device.Phone.WaitUntilSynced();
        }

        /// <summary>The server's level of the part in alice's van (VAN1).</summary>
        private double VanLevel(string aCode)
        {
            XElement level = XDocument.Parse(m_device.Server.Store("stock")).Root.Element("levels").Elements("level")
                .SingleOrDefault(l => (string)l.Attribute("location") == "VAN1" && (string)l.Attribute("code") == aCode);
            return level == null ? 0 : (double)level.Attribute("qty");
        }

        /// <summary>The row of the first list line holding the text.</summary>
        private static int Row(string aScreen, string aText)
        {
            Match row = Regex.Match(aScreen, "\\[(\\d+)\\] [^\\n]*" + Regex.Escape(aText));
            Assert.True(row.Success, "No row with [" + aText + "]:\n" + aScreen);
            return int.Parse(row.Groups[1].Value);
        }

        /// <summary>A signature across the pad: the app counts a pad with too little ink as unsigned.</summary>
        private void Sign(string aPad)
        {
            var points = new System.Text.StringBuilder();
            for (int x = 40, i = 0; x < 680; x += 20, i++)
            {
                points.Append(' ').Append(x).Append(',').Append(i % 2 == 0 ? 200 : 450);
            }
            m_device.Phone.WaitFor(aPad);
            m_device.Phone.Send("draw " + aPad + points);
        }

        /// <summary>Runs SQL on the phone's system database.</summary>
        private static void PhoneSql(string aPhoneFolder, string aSql)
        {
            string db = Path.Combine(aPhoneFolder, "sdcard", "Aldator", "Connect For Android", "Database", "system.db");
            using (var connection = new SqliteConnection("Data Source=" + db + ";Version=3;"))
            {
                connection.Open();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = aSql;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Sends the server stand-in's process a signal: STOP holds it, CONT lets it go on.</summary>
        private static void Signal(ServerProcess aServer, string aSignal)
        {
            foreach (string process in Directory.GetDirectories("/proc"))
            {
                string commandLine = File.Exists(process + "/cmdline") ? File.ReadAllText(process + "/cmdline") : "";
                if (commandLine.Contains(aServer.StoreFolder))
                {
                    Process.Start("kill", "-" + aSignal + " " + Path.GetFileName(process)).WaitForExit();
                }
            }
        }

        /// <summary>The panic screen closes on two Back presses in a row.</summary>
        private void LeavePanic()
        {
            m_device.Phone.Send("back");
            m_device.Phone.Send("back");
            m_device.Phone.Home();
        }
    }
}
