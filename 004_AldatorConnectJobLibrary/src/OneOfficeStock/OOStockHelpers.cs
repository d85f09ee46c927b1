/*
 * Keeps the handheld's OO stock data in step with the server and drives the transfer and
 * notification features built on it. IsOOStockEnabled gates the first-time download. SetUpData
 * clears the local level and pending-change tables and fetches a stock file through the file port.
 * It bulk-loads that file into levels and only then marks the persisted setup flag and queues an
 * init request. Transfers in and out are each kept as a group of sysdir entries, which
 * ProcessTransferData and CheckForExpiredTransferData update before refreshing any listening
 * screen. OOStockTimerProcedure polls on a background thread, queuing return and receipt checks
 * only when none is already queued. OOUserStockLevels turns a server list of other users'
 * available stock into levels joined with local user details.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Database;
using Aldator.Connect.JobLibrary.Stock.Products;
using OOStockInitRequest = Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Data.Init;
using OOStockUsedRequest = Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Used;
using OOStockReturnRequest = Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Return.Request;
using OOStockReceiptRequest = Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Receipt.Request;

namespace Aldator.Connect.JobLibrary.OneOfficeStock
{
    using Activity = Android.App.Activity;

    /// <summary>
    /// All members are static; the only persisted state it owns is the setup flag kept in the
    /// sysdir store under DATA_SETUP.
    /// </summary>
    public static class OOStockHelpers
    {
        /// <summary>
        /// Sysdir key whose value is "Y" or "N", read and written only through HasDataBeenSetUp.
        /// </summary>
        private const string DATA_SETUP = "oostock.data.setup";

        /// <summary>
        /// DismissStockTransferingNotification cancels by this ID, so it only removes a
        /// notification that was posted under the same number.
        /// </summary>
        public const int OOSTOCK_NEEDS_TRANSFERRING_NOTIFICATION_ID = 234567;

        /// <summary>
        /// Both checks must pass: the OneOfficeStockAvailable setting, which defaults to false when
        /// absent, and the server version comparison against 1.1.5.25. Failing either returns false
        /// and blocks SetUpDataProcess.
        /// </summary>
        public static bool IsOOStockEnabled()
        {
            if (Settings.GetSettings(nameof(IsOOStockEnabled)).GetSettingValueBoolean("OneOfficeStockAvailable", false) == false)
                return false;

            if (TSetupBase.IsFirstServerVersionLessThanSecond(TSetupBase.ConnectServerVersion, new Version(1, 1, 5, 25), true))
                return false;

            return true;
        }

        /// <summary>
        /// Reads the OneOfficeStockDisableWriteOff setting and treats an absent setting as false.
        /// </summary>
        public static bool DisableWriteOff()
        {
            return Settings.GetSettings(nameof(DisableWriteOff)).GetSettingValueBoolean("OneOfficeStockDisableWriteOff", false);
        }

        /// <summary>
        /// Reads the OneOfficeStockIntegersOnly setting and treats an absent setting as false.
        /// </summary>
        public static bool IntegersOnly()
        {
            return Settings.GetSettings(nameof(IntegersOnly)).GetSettingValueBoolean("OneOfficeStockIntegersOnly", false);
        }

        /// <summary>
        /// Handles the optional "receipts", "serverreturns" and "hhreturns" children, in that
        /// order, and each is skipped when missing. An exception in one step skips the steps after
        /// it and is reported as an alert rather than rethrown.
        /// </summary>
        public static void ProcessInitialData(System.Xml.XmlElement dataNode)
        {
            try
            {
                var receiptsNode = XMLFuncs.FindNodeNonRecursive("receipts", dataNode);

                if (receiptsNode != null)
                {
                    PendingChangeList.ProcessReceiptNode(receiptsNode);
                }

                var serverReturnsNode = XMLFuncs.FindNodeNonRecursive("serverreturns", dataNode);

                if (serverReturnsNode != null)
                {
                    PendingChangeList.ProcessReturnRequest(serverReturnsNode);
                }

                var handheldReturnsNode = XMLFuncs.FindNodeNonRecursive("hhreturns", dataNode);

                if (handheldReturnsNode != null)
                {
                    PendingChangeList.ProcessHHReturnsInitRequest(handheldReturnsNode);
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6877, "A problem occurred in OOStockHelpers.ProcessInitialData",
                    e, 2);
            }
        }

        /// <summary>
        /// Falls back to 60 minutes when the setting is not stored.
        /// </summary>
        public static int GetOneOfficeServerSyncFrequencyMins()
        {
            return Settings.GetSettings(nameof(GetOneOfficeServerSyncFrequencyMins)).GetSettingValueInt("OneOfficeServerSyncFrequencyMins", 60);
        }

        /// <summary>
        /// Returns null for a null or empty code and when no row matches; if several rows share the
        /// code, only the first is loaded.
        /// </summary>
        public static TStockProduct LoadStockProduct(string code)
        {
            TStockProduct product = null;

            if (code != null && code != "")
            {
                var sql = "SELECT * FROM stockproducts WHERE code = '" + DatabaseSQLite.Sanitize(code) + "';";

                var dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

                if (dt.Rows.Count > 0)
                {
                    product = new TStockProduct();

                    product.LoadFromDataRow(dt.Rows[0]);
                }
            }

            return product;
        }

        /// <summary>
        /// Enabling hands off to SetUpData on a new thread, which does nothing if the data is
        /// already set up. Disabling wipes both local tables and resets the flag, so the next
        /// enable downloads fresh data.
        /// </summary>
        public static void HHSettingChanged(bool ooEnabled)
        {
            try
            {
                Log.WriteLog("The One Office stock hh setting has changed to [" + ooEnabled + "]", ELogType.OneOffice);

                if (ooEnabled)
                    SetUpData(true);
                else
                {
                    ClearData();
                    HasDataBeenSetUp = false;
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6790, "A problem occurred in OOStockHelpers.HHSettingChanged",
                    e, 2);
            }
        }
        /// <summary>
        /// With runInSeparateThread true the caller returns at once, and any failure surfaces only
        /// through the alert in SetUpDataProcess.
        /// </summary>
        public static void SetUpData(bool runInSeparateThread)
        {
            if (runInSeparateThread)
            {
                new Thread(SetUpDataProcess).Start();
            }
            else
            {
                SetUpDataProcess();
            }
        }

        private static void SetUpDataProcess()
        {
            try
            {
                // The flag check stops a repeat download. ClearData runs first so levels from an
                // earlier load cannot mix with the new file.
                if (IsOOStockEnabled() && HasDataBeenSetUp == false)
                {
                    ClearData();

                    FileCustomStock request = new FileCustomStock();

                    var result = request.SendMessageViaFilePort("Getting One Office Stock", true);

                    if (result.WasMessageSentSuccessfully())
                    {
                        var fileID = GetFileIDString(result.GetConnectReplyMatchingSentCommandList());

                        // "-1" is the default GetFileIDString returns when the reply has no file
                        // attribute, so no download is attempted then.
                        if (fileID != null && fileID != "-1")
                        {
                            DownloadOOStockFile(int.Parse(fileID));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6791, "A problem occurred in OOStockHelpers.SetUpDataProcess",
                    e, 2);
            }
        }

        /// <summary>
        /// Takes the "file" attribute of the "database" node found in the reply's XML and returns
        /// "-1" when it is absent.
        /// </summary>
        private static string GetFileIDString(ConnectMessage reply)
        {
            var cmdData = reply.CData.XMLData;

            var defaultsNode = XMLFuncs.FindNode("database", cmdData);

            return XMLFuncs.FindAttributeValue("file", defaultsNode, "-1");
        }

        /// <summary>
        /// Releases any cached connection to the oostock database and deletes an old copy first.
        /// That way the Exists check after the download reflects only this download. If no file
        /// arrives, HasDataBeenSetUp stays false and a later SetUpData call tries again.
        /// </summary>
        private static void DownloadOOStockFile(int fileID)
        {
            var localFile = TSetupBase.Dirs.DatabasesFolder + "/oostock.db";

            DatabaseSQLite.ClearConnection(DatabaseSQLite.DBConnString("oostock"));

            if (System.IO.File.Exists(localFile)) System.IO.File.Delete(localFile);

            BaseHttpFuncs.DownloadFile(fileID, localFile, false, false);

            if (System.IO.File.Exists(localFile))
            {
                // Only the code and ooqty columns are read; LevelList turns them into levels and
                // inserts them in one bulk step.
                var ds = DatabaseSQLite.ExecuteQuery(DatabaseSQLite.DBConnString("oostock"), "SELECT code,ooqty FROM oostock;");

                LevelList.LoadFromOOStockTable(ds).BulkInsert();

                // The connection is released before the delete so the database file is not still
                // held open when it is removed.
                DatabaseSQLite.ClearConnection(DatabaseSQLite.DBConnString("oostock"));

                System.IO.File.Delete(localFile);

                // Set only after the levels are stored. The init request is then queued with
                // ESendingMode.Later rather than sent inline.
                HasDataBeenSetUp = true;

                OOStockInitRequest request = new OOStockInitRequest();

                request.SendMessage("Requesting stock data", ESendingMode.Later, SendPortMode.Normal);
            }
        }

        /// <summary>
        /// Stored as a "Y"/"N" string in the sysdir store; a missing key reads as "N", which
        /// converts to false.
        /// </summary>
        public static bool HasDataBeenSetUp
        {
            get
            {
                return TConverting.ToBoolean(SysDirManager.GetSysDirValue(DATA_SETUP, "N"), false);
            }
            set
            {
                SysDirManager.SaveSysdirValue(DATA_SETUP, value ? "Y" : "N");
            }
        }

        /// <summary>
        /// Empties the level and pending-change tables in the system database as two separate
        /// statements.
        /// </summary>
        private static void ClearData()
        {
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "DELETE FROM oostock_levels");
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "DELETE FROM oostock_pendingchanges");
        }

        /// <summary>
        /// Pending changes of type UsedOnJob are keyed by the job ID as a string. They are sent
        /// first and only then applied to levels and removed, so if SendMessage throws, the levels
        /// stay unchanged and the changes remain stored.
        /// </summary>
        public static void SendUsedPartsOnJobClose(int jobID, string ref3, string customerID)
        {
            try
            {
                PendingChangeList pcl = PendingChangeList.Load(PendingChangeType.UsedOnJob, jobID.ToString());

                if (pcl.Count > 0)
                {
                    OOStockUsedRequest js = new OOStockUsedRequest(customerID, ref3, jobID, pcl);
                    js.SendMessage("Stock used", false, false, SendPortMode.Normal);
                    PendingChangeList.AdjustLevelsAndRemove(pcl);
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6827, "A problem occurred in OOStockHelpers.SendUsedPartsOnJobClose",
                    e, 2);
                Log.WriteErrorLog(e);
            }
        }

        /// <summary>
        /// Deletes only UsedOnJob rows whose extrainfo equals this job ID; other change types with
        /// the same extrainfo are kept.
        /// </summary>
        public static void DeletePendingChangesForJob(int jobID)
        {
            try
            {
                var sql = "DELETE FROM oostock_pendingchanges" +
                    " WHERE extrainfo = '" + DatabaseSQLite.Sanitize(jobID.ToString()) + "'" +
                    " AND type = '" + DatabaseSQLite.Sanitize(PendingChangeType.UsedOnJob.ToString()) + "';";

                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6828, "A problem occurred deleting the pending changes for jobid [" + jobID + "]", e, 2);
            }
        }

        /// <summary>
        /// Deletes every UsedOnJob change whose extrainfo is not a job ID in JobList. For jobs 5
        /// and 9 the SQL ends "AND extrainfo NOT IN (5,9);". With no jobs the NOT IN clause is left
        /// out, so every UsedOnJob change is deleted.
        /// </summary>
        public static void RemoveOrphanedPendingChanges()
        {
            try
            {
                List<int> jobIDs = JobList.JobDetails.Select(j => j.JobID).Distinct().ToList();

                StringBuilder builder = new StringBuilder();

                builder.Append("DELETE FROM oostock_pendingchanges" +
                    " WHERE type = '" + DatabaseSQLite.Sanitize(PendingChangeType.UsedOnJob.ToString()) + "'");

                if (jobIDs.Count > 0)
                {
                    builder.Append(" AND extrainfo NOT IN (");

                    // Writes a comma after each ID except the last, which gets the closing bracket
                    // instead.
                    for (int j = 0; j < jobIDs.Count; j++)
                    {
                        builder.Append(DatabaseSQLite.Sanitize(jobIDs[j]));

                        if (j == jobIDs.Count - 1)
                        {
                            builder.Append(")");
                        }
                        else
                        {
                            builder.Append(",");
                        }
                    }
                }

                builder.Append(";");

                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, builder.ToString());
            }
            catch(Exception e)
            {
                AlertHandler.SendAlert(6829, "A problem occurred deleting the pending changes for jobid [RemoveOrphanedPendingChanges]", e, 2);
            }
        }

        /// <summary>
        /// Builds a bracketed list of distinct OORef values, showing at most three. For example A
        /// gives "[ref:A]", A,B gives "[refs: A, B]", and A,B,C,D gives "[refs: A, B, C...]". An
        /// empty list gives "".
        /// </summary>
        private static string ParseListForDisplay(PendingChangeList itemsPendingReturn)
        {
            var refs = itemsPendingReturn.Select(i => i.ServerReturnExtraInfo.OORef).Distinct().ToList();

            if (refs.Count == 0)
            {
                return "";
            }
            else if (refs.Count == 1)
            {
                return "[ref:" + refs[0] + "]";
            }
            else
            {
                var strRef = "";

                if (refs.Count > 3)
                {
                    refs = refs.GetRange(0, 3);

                    strRef = "...";
                }

                return "[refs: " + String.Join(", ", refs) + strRef + "]";
            }
        }

        /// <summary>
        /// Builds up to two message lines, one for items to return and one for stock awaiting
        /// pick-up, and hands them to the notification receiver. When neither list has items, null
        /// is passed in place of notification data.
        /// </summary>
        public static void ShowStockNotification()
        {
            var heading = "Stock";

            var pendingReturnItemChanges = PendingChangeList.GetItemsAwaitingReturn();
            var awaitingDelivery = PendingChangeList.GetItemsAwaitingPickUp();

            if (awaitingDelivery.Count > 0 || pendingReturnItemChanges.Count > 0)
            {
                string msg = "";

                // Singular or plural wording depends on the item count, not the number of distinct
                // refs. Two items sharing one ref still read "There are [ref:X] items to return."
                if (pendingReturnItemChanges.Count == 1)
                {
                    msg = msg + "There is an item " + ParseListForDisplay(pendingReturnItemChanges) + " to return.";
                }
                else if (pendingReturnItemChanges.Count > 1)
                {
                    msg = msg + "There are " + ParseListForDisplay(pendingReturnItemChanges) + " items to return.";
                }

                if (awaitingDelivery.Count >= 1)
                {
                    // The newline is added only when a return line already exists, so a
                    // delivery-only message has no leading blank line.
                    if (msg != "")
                    {
                        msg += System.Environment.NewLine;
                    }

                    msg = msg + "Stock Update: You will have stock orders " + ParseListForDisplay(awaitingDelivery) +
                                " marked for your attention arriving at your stockholding within 72 hours. Please confirm receipt when you have it.";
                }

                StockNotificationData data = new StockNotificationData(msg, heading);

                NotificationReceiver.DoProcessNotification(NotificationType.Stock, data);
            }
            else
            {
                NotificationReceiver.DoProcessNotification(NotificationType.Stock, null);
            }
        }

        public static void DismissStockTransferingNotification()
        {
            // Takes the system notification service from whatever context is current at call time.
            NotificationManager manager = (NotificationManager)AppStorage.GetAppStorageInstance().ContextManager.CurrentContext.GetSystemService(Context.NotificationService);

            manager.Cancel(OOSTOCK_NEEDS_TRANSFERRING_NOTIFICATION_ID);
        }

        /// <summary>
        /// Checks the incoming and outgoing transfers separately; each counts as expired once its
        /// Timeout is at or before the current time. This is called from the timer thread, so any
        /// toast is posted through RunOnUiThread, and only when the current context is an Activity.
        /// </summary>
        public static void CheckForExpiredTransferData()
        {
            OOStockTransferInItem itemIn = OOStockTransferInItem.Load();
            var context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;

            if (itemIn != null && itemIn.Timeout <= TConverting.GetCurrentDT())
            {
                OOStockTransferInItem.Clear();

                // Only the incoming side cancels the transfer notification; the outgoing branch
                // below does not.
                DismissStockTransferingNotification();

                UpdateTransferInGUI();

                if (context is Activity)
                {
                    ((Activity)context).RunOnUiThread(() =>
                    {
                        Toast.MakeText(context, "You have run out of time to transfer " + itemIn.Description, ToastLength.Long).Show();
                    });
                }
            }

            OOStockTransferOutItem itemOut = OOStockTransferOutItem.Load();

            // Timeout is nullable on the outgoing item, and comparing a null value with <= yields
            // false, so an outgoing item saved without a timeout never expires here.
            if (itemOut != null && itemOut.Timeout <= TConverting.GetCurrentDT())
            {
                OOStockTransferOutItem.Clear();

                UpdateTransferOutGUI();

                if (context is Activity)
                {
                    ((Activity)context).RunOnUiThread(() =>
                    {
                        Toast.MakeText(context, "You have run out of time to donate " + itemOut.Description, ToastLength.Long).Show();
                    });
                }
            }
        }

        /// <summary>
        /// Handles the optional "receive", "donated" and "aborted" children in that order. Unlike
        /// ProcessInitialData there is no catch here, so exceptions reach the caller.
        /// </summary>
        public static void ProcessTransferData(System.Xml.XmlNode transferDataNode)
        {
            var receiveNode = XMLFuncs.FindNodeNonRecursive("receive", transferDataNode);

            if(receiveNode != null)
            {
                ProcessTransferReceiveNode(receiveNode);
            }

            var donatedNode = XMLFuncs.FindNodeNonRecursive("donated", transferDataNode);

            if (donatedNode != null)
            {
                ProcessTransferDonatedNode(donatedNode);
            }

            var abortedNode = XMLFuncs.FindNodeNonRecursive("aborted", transferDataNode);

            if (abortedNode != null)
            {
                ProcessTransferAbortedNode(abortedNode);
            }
        }

        /// <summary>
        /// Acts only when an incoming transfer is stored; otherwise the aborted node is ignored.
        /// Once one is stored, the "description" child must be present, or reading InnerText
        /// throws.
        /// </summary>
        private static void ProcessTransferAbortedNode(System.Xml.XmlNode abortedNode)
        {
            var inData = OOStockTransferInItem.Load();

            if (inData != null)
            {
                OOStockTransferInItem.Clear();

                string description = XMLFuncs.FindNodeNonRecursive("description", abortedNode).InnerText;
                var context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;

                if (context is Activity)
                {
                    ((Activity)context).RunOnUiThread(() =>
                    {
                        Toast.MakeText(context, "The stock transfer of " + description + " has been cancelled", ToastLength.Long).Show();
                    });
                }

                DismissStockTransferingNotification();

                UpdateTransferInGUI();
            }
        }

        /// <summary>
        /// Clears the stored outgoing transfer and subtracts the donated quantity from the local
        /// level for the code, without comparing it to what was stored. For example, a level of 10
        /// with qty 3 becomes 7 and is saved.
        /// </summary>
        private static void ProcessTransferDonatedNode(System.Xml.XmlNode donatedNode)
        {
            OOStockTransferOutItem.Clear();

            string description = XMLFuncs.FindNodeNonRecursive("description", donatedNode).InnerText;
            string code = XMLFuncs.FindNodeNonRecursive("code", donatedNode).InnerText;
            float qty = TConverting.ToFloat(XMLFuncs.FindNodeNonRecursive("qty", donatedNode).InnerText);

            Level level = LevelList.GetLevel(code);
            level.Qty -= qty;
            level.Save();

            var context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;

            if (context is Activity)
            {
                ((Activity)context).RunOnUiThread(() =>
                {
                    Toast.MakeText(context, "The stock transfer of " + description + " has been completed", ToastLength.Long).Show();
                });
            }

            UpdateTransferOutGUI();
        }

        /// <summary>
        /// Reads six child nodes into a new incoming item, and each must be present. Saving
        /// replaces any incoming transfer already stored. The notification receives the item, and
        /// the recipient side of the screen is then refreshed.
        /// </summary>
        private static void ProcessTransferReceiveNode(System.Xml.XmlNode receiveNode)
        {
            OOStockTransferInItem data = new OOStockTransferInItem();

            data.Donor = XMLFuncs.FindNodeNonRecursive("fromlocation", receiveNode).InnerText;
            data.Description = XMLFuncs.FindNodeNonRecursive("description", receiveNode).InnerText;

            data.Code = XMLFuncs.FindNodeNonRecursive("code", receiveNode).InnerText;
            data.Qty = TConverting.ToFloat(XMLFuncs.FindNodeNonRecursive("qty", receiveNode).InnerText);
            data.Timeout = TConverting.ToDateTime(XMLFuncs.FindNodeNonRecursive("timeout", receiveNode).InnerText);
            data.ID = TConverting.ToInt(XMLFuncs.FindNodeNonRecursive("id", receiveNode).InnerText);

            data.Save();

            NotificationReceiver.DoProcessNotification(NotificationType.OOStockNeedsTransferring, data);

            UpdateTransferInGUI();
        }

        /// <summary>
        /// Refreshes the current screen as the recipient of a transfer.
        /// </summary>
        public static void UpdateTransferInGUI()
        {
            UpdateOOStockOptionsGUI(true);
        }

        /// <summary>
        /// Refreshes the current screen as the donor of a transfer.
        /// </summary>
        public static void UpdateTransferOutGUI()
        {
            UpdateOOStockOptionsGUI(false);
        }

        /// <summary>
        /// Does nothing unless the current context is an Activity that also implements
        /// IOOStockTransferUpdated. The delegate has its own try because it runs on the activity
        /// thread after the outer try has already returned.
        /// </summary>
        public static void UpdateOOStockOptionsGUI(bool updateAsRecipient)
        {
            try
            {
                var context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;

                if (context != null && context is IOOStockTransferUpdated && context is Activity)
                {
                    ActivitySupport.RunOnActivityThread((Activity)context, () =>
                    {
                        try
                        {
                            ((IOOStockTransferUpdated)context).ItemUpdated(updateAsRecipient);
                        }
                        catch (Exception e)
                        {
                            AlertHandler.SendAlert(6939, "A problem occurred in OOStockHelpers.RefreshGUI.Delegate", e, 2);
                        }
                    });
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6938, "A problem occurred in OOStockHelpers.RefreshGUI", e, 2);
            }
        }
    }

    /// <summary>
    /// Timer task that passes its interval, the name "oostock" and true to TimerProcedure.
    /// </summary>
    public class OOStockTimerProcedure : TimerProcedure
    {
        public OOStockTimerProcedure(int aInterval)
            : base(aInterval, "oostock", true)
        {
        }

        /// <summary>
        /// Polling touches the database and the send queue, so it runs on its own thread and Run
        /// returns at once.
        /// </summary>
        override protected void Run()
        {
            Thread thread = new Thread(PollServer);

            thread.Start();
        }

        /// <summary>
        /// Each request is queued only if no queue row already has the same description. The
        /// heading text therefore doubles as the duplicate check: changing it here without matching
        /// the SQL would queue a new request on every tick.
        /// </summary>
        public static void PollServer()
        {
            try
            {
                var heading = "Checking OO Stock Returns";

                string sql = "SELECT COUNT(*) FROM queue" +
                " WHERE description = '" + DatabaseSQLite.Sanitize(heading) + "';";

                if (DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, sql) == 0)
                {

                    OOStockReturnRequest request = new OOStockReturnRequest();

                    request.SendMessage(heading, ESendingMode.Later, SendPortMode.Normal);
                }

                heading = "Checking OO Stock Receipts";

                sql = "SELECT COUNT(*) FROM queue" +
                " WHERE description = '" + DatabaseSQLite.Sanitize(heading) + "';";

                if (DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, sql) == 0)
                {
                    var request = new OOStockReceiptRequest();

                    request.SendMessage(heading, ESendingMode.Later, SendPortMode.Normal);
                }

                // Runs after both queue checks on every poll, so transfer expiry is checked at the
                // timer interval.
                OOStockHelpers.CheckForExpiredTransferData();
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6830, "A problem occurred in the OOStockTimerProcedure", e, 2);
            }
        }
    }

    /// <summary>
    /// An incoming transfer kept as six sysdir entries. The presence of the donor entry alone
    /// decides whether one exists.
    /// </summary>
    public class OOStockTransferInItem
    {
        private const string DONOR_KEY = "oostock.transferin.donor";
        private const string ID_KEY = "oostock.transferin.id";
        private const string CODE_KEY = "oostock.transferin.code";
        private const string DESCRIPTION_KEY = "oostock.transferin.description";
        private const string QTY_KEY = "oostock.transferin.qty";
        private const string TIMEOUT_KEY = "oostock.transferin.timeout";

        public string Donor { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public float Qty { get; set; }
        public DateTime Timeout { get; set; }
        public int ID { get; set; }

        /// <summary>
        /// Writes the timeout in the fixed pattern yyyy-MM-ddTHH:mm:ss. Load reads it back through
        /// TConverting.ToDateTime.
        /// </summary>
        public void Save()
        {
            SysDirManager.SaveSysdirValue(DONOR_KEY, Donor);
            SysDirManager.SaveSysdirValue(CODE_KEY, Code);
            SysDirManager.SaveSysdirValue(DESCRIPTION_KEY, Description);
            SysDirManager.SaveSysdirValue(QTY_KEY, Qty.ToString());
            SysDirManager.SaveSysdirValue(ID_KEY, ID.ToString());
            SysDirManager.SaveSysdirValue(TIMEOUT_KEY, Timeout.ToString("yyyy-MM-ddTHH:mm:ss"));
        }

        /// <summary>
        /// Returns null when no donor value is stored. The other fields are read without checks and
        /// converted by TConverting even if their keys are missing.
        /// </summary>
        public static OOStockTransferInItem Load()
        {
            string temp = SysDirManager.GetSysDirValue(DONOR_KEY, null);

            if (temp == null)
                return null;

            OOStockTransferInItem item = new OOStockTransferInItem();

            item.Donor = temp;

            temp = SysDirManager.GetSysDirValue(CODE_KEY, null);
            item.Code = temp;
            temp = SysDirManager.GetSysDirValue(DESCRIPTION_KEY, null);
            item.Description = temp;
            temp = SysDirManager.GetSysDirValue(QTY_KEY, null);
            item.Qty = TConverting.ToFloat(temp);
            temp = SysDirManager.GetSysDirValue(ID_KEY, null);
            item.ID = TConverting.ToInt(temp);
            temp = SysDirManager.GetSysDirValue(TIMEOUT_KEY, null);
            item.Timeout = TConverting.ToDateTime(temp);

            return item;
        }

        /// <summary>
        /// Removes all six keys, after which Load returns null.
        /// </summary>
        public static void Clear()
        {
            SysDirManager.DeleteSysDirName(DONOR_KEY);
            SysDirManager.DeleteSysDirName(ID_KEY);
            SysDirManager.DeleteSysDirName(CODE_KEY);
            SysDirManager.DeleteSysDirName(DESCRIPTION_KEY);
            SysDirManager.DeleteSysDirName(QTY_KEY);
            SysDirManager.DeleteSysDirName(TIMEOUT_KEY);
        }
    }

    /// <summary>
    /// An outgoing transfer stored like the incoming one, except that ID and Timeout are optional
    /// and are saved or removed together.
    /// </summary>
    public class OOStockTransferOutItem
    {
        private const string RECIPIENT_KEY = "oostock.transferout.recipient";
        private const string ID_KEY = "oostock.transferout.id";
        private const string CODE_KEY = "oostock.transferout.code";
        private const string DESCRIPTION_KEY = "oostock.transferout.description";
        private const string QTY_KEY = "oostock.transferout.qty";
        private const string TIMEOUT_KEY = "oostock.transferout.timeout";

        public string Recipient { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public float Qty { get; set; }
        public DateTime? Timeout { get; set; }
        public int? ID { get; set; }

        /// <summary>
        /// When ID is set, Timeout must also be set, or Timeout.Value throws
        /// InvalidOperationException. When ID is null, both keys are deleted so an older ID and
        /// timeout cannot reappear on Load.
        /// </summary>
        public void Save()
        {
            SysDirManager.SaveSysdirValue(RECIPIENT_KEY, Recipient);
            SysDirManager.SaveSysdirValue(CODE_KEY, Code);
            SysDirManager.SaveSysdirValue(DESCRIPTION_KEY, Description);
            SysDirManager.SaveSysdirValue(QTY_KEY, Qty.ToString());

            if (ID != null)
            {
                SysDirManager.SaveSysdirValue(ID_KEY, ID.ToString());
                SysDirManager.SaveSysdirValue(TIMEOUT_KEY, Timeout.Value.ToString("yyyy-MM-ddTHH:mm:ss"));
            }
            else
            {
                SysDirManager.DeleteSysDirName(ID_KEY);
                SysDirManager.DeleteSysDirName(TIMEOUT_KEY);
            }
        }

        /// <summary>
        /// Returns null when no recipient is stored. ID and Timeout stay null when their keys are
        /// absent, which keeps the item out of the expiry check.
        /// </summary>
        public static OOStockTransferOutItem Load()
        {
            string temp = SysDirManager.GetSysDirValue(RECIPIENT_KEY, null);

            if (temp == null)
                return null;

            OOStockTransferOutItem item = new OOStockTransferOutItem();

            item.Recipient = temp;

            temp = SysDirManager.GetSysDirValue(CODE_KEY, null);
            item.Code = temp;
            temp = SysDirManager.GetSysDirValue(DESCRIPTION_KEY, null);
            item.Description = temp;
            temp = SysDirManager.GetSysDirValue(QTY_KEY, null);
            item.Qty = TConverting.ToFloat(temp);
            temp = SysDirManager.GetSysDirValue(ID_KEY, null);

            if (temp != null) item.ID = TConverting.ToInt(temp);

            temp = SysDirManager.GetSysDirValue(TIMEOUT_KEY, null);

            if (temp != null) item.Timeout = TConverting.ToDateTime(temp);

            return item;
        }

        public static void Clear()
        {
            SysDirManager.DeleteSysDirName(RECIPIENT_KEY);
            SysDirManager.DeleteSysDirName(ID_KEY);
            SysDirManager.DeleteSysDirName(CODE_KEY);
            SysDirManager.DeleteSysDirName(DESCRIPTION_KEY);
            SysDirManager.DeleteSysDirName(QTY_KEY);
            SysDirManager.DeleteSysDirName(TIMEOUT_KEY);
        }
    }

    /// <summary>
    /// A list of available stock held by other users, built from server XML.
    /// </summary>
    public class OOUserStockLevels : List<OOUserStockLevel>
    {
        /// <summary>
        /// Expects a "users" node holding "user" nodes. Each needs userid, code and availableqty,
        /// and may have a distance that becomes -1 when missing or not an integer. Each level is
        /// added to the list before GetUserData fills in its name and phone.
        /// </summary>
        public static OOUserStockLevels LoadFromXML(System.Xml.XmlNode dataNode)
        {
            OOUserStockLevels list = new OOUserStockLevels();

            var usersNode = XMLFuncs.FindNodeNonRecursive("users", dataNode);

            foreach (System.Xml.XmlNode userNode in XMLFuncs.FindNodesNonRecursive("user", usersNode))
            {
                var miles = -1;

                var milesNode = XMLFuncs.FindNodeNonRecursive("distance", userNode);

                if(milesNode != null)
                {
                    miles = TConverting.ToInt(milesNode.InnerText, -1);
                }

                var userID = XMLFuncs.FindNodeNonRecursive("userid", userNode).InnerText;
                var code = XMLFuncs.FindNodeNonRecursive("code", userNode).InnerText;
                // float.Parse uses the invariant culture and throws on a missing or badly formed
                // quantity, which stops the whole load.
                var availableQty = float.Parse(XMLFuncs.FindNodeNonRecursive("availableqty", userNode).InnerText, System.Globalization.CultureInfo.InvariantCulture);

                var level = new OOUserStockLevel() { AvailableQty = availableQty, Code = code, UserID = userID, DistanceMiles = miles };

                list.Add(level);

                GetUserData(userID, level);
            }

            return list;
        }

        /// <summary>
        /// Matches the user ID without regard to case. When no row is found, the name and phone are
        /// set to empty strings rather than left null.
        /// </summary>
        private static void GetUserData(string userID, OOUserStockLevel level)
        {
            string sql = "SELECT mobile,fullName FROM users" +
                " WHERE id = '" + DatabaseSQLite.Sanitize(userID) + "'  COLLATE NOCASE;";

            var dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

            if (dt.Rows.Count > 0)
            {
                level.UserName = dt.Rows[0]["fullName"].ToString();
                level.UserPhoneNo = dt.Rows[0]["mobile"].ToString();
            }
            else
            {
                level.UserName = "";
                level.UserPhoneNo = "";
            }
        }
    }
}
