/*
 * Static helpers around the outgoing message queue and server responses. Three checks query the
 * queue table in the system SQLite database: by the admin-sync flag, by description, or by
 * rebuilding every queued postdata XML into a ConnectMessage and matching its module and commands
 * through CompareCommand. AdminSynchronise uses the first check so that it never queues a second
 * sync message, and it holds the GPS readings storage lock while it sends and clears readings.
 * ProcessServerResponseEx passes a server reply to the request handler registered under its full
 * command key in ServerCommunicationManager.Communication.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

using Aldator.Connect.Common;
using Aldator.Connect.Common.GPS.Internal;
using Aldator.Common;
using Aldator.Connect.Common.ServerCommunication;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Admin;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Job;

namespace Aldator.Connect.JobLibrary.ServerCommunication
{
    /// <summary>
    /// Implements interface and overrides functions defined there 
    /// that manages requests to the Aldator Connect server
    /// </summary>
    public class HttpFuncs : BaseHttpFuncs

        // --------------------------------------------------------------------
    {
        private class TResponseBundelList : List<TResponseBundle> { }

        /// <summary>
        /// Pairs a ConnectMessage with a ConnectCommandList so the two are held as one item;
        /// TResponseBundelList is a plain list of these.
        /// </summary>
        private class TResponseBundle
        {
            public ConnectMessage Message { get; set;}
            public ConnectCommandList CommandList {get; set; }

            public TResponseBundle(ConnectMessage aMessage, ConnectCommandList aCommandList)
            {
                this.Message = aMessage;
                this.CommandList = aCommandList;
            }
        }

        /// <summary>
        /// Counts queue rows whose isAdminSync column equals the sanitized true value. It returns
        /// true only when that count is above zero. An empty result set, or any exception (reported
        /// as alert 5589), gives false, so a failed check lets AdminSynchronise go on and queue a
        /// message.
        /// </summary>
        public static bool IsThereAdminSyncMessageAlreadyInQueue()
        {
            try
            {
                string query = "SELECT COUNT(*) from queue WHERE isAdminSync = '" + DatabaseSQLite.Sanitize(true) + "'";
                DataTable results = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
                if (results.Rows.Count > 0)
                {
                    return TConverting.ToInt(results.Rows[0][0].ToString()) > 0;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5589, "A problem occurred finding out whether there is an Admin Sync message already in the queue", ex, 3);
            }
            return false;
        }

        /// <summary>
        /// Uses the same count-and-compare approach as the admin sync check, matched on the exact
        /// description column instead. Any exception is alerted and gives false.
        /// </summary>
        public static bool IsThereMessageWithDescriptionInTheQueue(string description)
        {
            try
            {
                string query = "SELECT COUNT(*) from queue WHERE description = '" + DatabaseSQLite.Sanitize(description) + "'";
                DataTable results = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
                if (results.Rows.Count > 0)
                {
                    return TConverting.ToInt(results.Rows[0][0].ToString()) > 0;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5589, "A problem occurred finding out whether there is an Admin Sync message already in the queue", ex, 3);
            }
            return false;
        }

        /// <summary>
        /// Matches on a module and up to three commands rather than on a column, so every queued
        /// postdata is loaded as XML and rebuilt into a ConnectMessage. The module is compared
        /// case-insensitively, and the commands go through CompareCommand, where null and empty
        /// count as equal. The loop stops at the first match. If a row fails to parse before a
        /// match, the exception ends the scan, alert 6174 is sent and false is returned.
        /// </summary>
        public static bool IsThereMessageWithCommandListInQueue(string module, string command1, string command2, string command3)
        {
            bool wasFound = false;
            try
            {
                string query = "select postdata from queue";
                DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query, true, ELogLevel.LOG_LEVEL_DUMMY_CALLS);

                foreach (DataRow dr in dt.Rows)
                {
                    string queueValue = (string)dr["postdata"];

                    XmlDocument xdQueue = new XmlDocument();
                    xdQueue.LoadXml(queueValue);

                    ConnectMessage msg = new ConnectMessage();
                    msg.LoadFromXML(xdQueue.DocumentElement);

                    if (msg.CHeader.CCommandList.Module.ToLower() == module.ToLower()
                        &&
                        CompareCommand(msg.CHeader.CCommandList.Command1, command1)
                        &&
                        CompareCommand(msg.CHeader.CCommandList.Command2, command2)
                        &&
                        CompareCommand(msg.CHeader.CCommandList.Command3, command3)
                        )
                    {
                        wasFound = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6174, "A problem occurred checking if a message is already in the queue", ex, 2);
            }
            return wasFound;
        }

        /// <summary>
        /// Case-insensitive equality in which null and the empty string are the same "no command"
        /// value. For example, (null, "") gives true, ("Get", "get") gives true, and ("get", null)
        /// gives false because only one side has a value.
        /// </summary>
        private static bool CompareCommand(string command1, string command2)
        {
            bool isCommand1SomeString = (command1 != null) && (command1 != "");
            bool isCommand2SomeString = (command2 != null) && (command2 != "");
            if (!isCommand1SomeString && !isCommand2SomeString)
                return true;

            if (isCommand1SomeString && !isCommand2SomeString)
                return false;

            if (!isCommand1SomeString && isCommand2SomeString)
                return false;

            return command1.ToLower() == command2.ToLower();

        }

        /// <summary>
        /// Queues at most one admin sync message at a time: if one is already waiting, the call
        /// only writes a debug log and returns.
        /// </summary>
        public static void AdminSynchronise(TAdminSynchroniseParams aParams)
        {
            if (IsThereAdminSyncMessageAlreadyInQueue())
            {
                Log.WriteLog("Not creating sync message - there is already one in the queue", ELogType.DEBUG);
            }
            else
            {

                Synchronise synchronise = new Synchronise(aParams.SendGPSReadings);

                try
                {
                    //
                    // It's important that while this operation is going on that
                    // the gps readings are not being added or the queue manager deleting from the queue
                    // or amending to the queue gps readings.
                    //
                    TGPSReadingsStorage.Instance.LockReadingContainer();
                    try
                    {
                        // Readings are cleared only after SendMessage returns. If SendMessage
                        // throws, ClearReadings is skipped, the finally still releases the lock,
                        // and the outer catch logs the error, so the readings stay for a later
                        // sync.
                        synchronise.SendMessage("Synchronising", false);                                
                        TGPSReadingsStorage.Instance.ClearReadings();
                    }
                    finally
                    {
                        // Unlock reading storage's internal lock
                        TGPSReadingsStorage.Instance.UnLockReadingContainer();
                    }
                }
                catch (Exception)
                {
                    Log.WriteLog("An error occurred creating the admin sync message", ELogType.ERROR);
                }
            }
        }

        // -------------------------------------------------------------------------
        /// <summary>
        /// Calls HTTP POST using the system's preferences to create a new admin sync task.
        /// </summary>
        public static void DoServerSynchronize(TAdminSynchroniseParams aParams)
        {
            HttpFuncs.AdminSynchronise(aParams);
        }

        // -------------------------------------------------------------------------
        /// <summary>
        /// Processes responses from the Aldator Connect server.
        /// </summary>
        public static void ProcessServerResponseEx(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
        {
            // Lower-cases the module and the three commands before building the lookup key, so the
            // key does not depend on the case the server used.
            string cmd = ServerCommunicationRequests.ServerCommunicationRequest
                .GetFullCommand(cclResponse.Module.ToLower(), cclResponse.Command1.ToLower(), cclResponse.Command2.ToLower(), cclResponse.Command3.ToLower());

            // If a handler is found, it runs only when the system database is set up; otherwise
            // the response is ignored without any alert.
            ServerCommunicationRequests.ServerCommunicationRequest requestHandler = ServerCommunicationManager.Communication.Get(cmd);
            // No handler is registered under this key, so alert 3178 names the key and the
            // response is dropped.
            if (null == requestHandler)
            {
                AlertHandler.SendAlert(3178, "Unknown server response: [" + cmd + "]", 2);
                return;
            }

            // If db is set up
            if (TSetupBase.Database.SystemDatabase.IsSetup)
            {
                // Actually process response
                requestHandler.ProcessResponse(cmResponse, cclResponse, sentMessage);
            }

        }
    }
}
