/*
 * Pulls task updates from the server, or takes them from an admin sync XML node, turns each row
 * node into a Task and hands the list to Task to delete and rebuild the stored records. Go and
 * ProcessAdminSyncUpdate both feed ProcessRows, which runs the delete step before building the
 * insert queries. Go returns false only when the request was not sent or the reply holds no tasks.
 * A thrown exception is turned into alert 5955, and Go still returns true.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Widget;
using System.Xml;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.JobLibrary
{
    /// <summary>
    /// Parses data received from the server and saves systems data to sqllite
    /// </summary>
    public class SaveTaskUpdateData
    {
        /// <summary>
        /// Processes the server message of data requested and updates the database accordingly
        ///
        /// </summary>
        public bool Go()
        {
            try
            {
                Processing.Update("Updating tasks - please wait");

                //Request some data from the server and store it accordingly
                ServerResponseData lServerResponseData;

                // The data-operation request wraps the query supplied by Task under the connect /
                // updateTasks command pair.
                lServerResponseData = BaseHttpFuncs.SendConnectDocumentNow(DBQuery.CreateDataOperationMessage(Task.GetDataOpQuery(),"connect","updateTasks"));

                if (!lServerResponseData.WasMessageSentSuccessfully())
                    return false;

                // Only the reply matching the command just sent is checked for task rows.
                ConnectMessage msg = lServerResponseData.GetConnectReplyMatchingSentCommandList();
                if (!Task.AreThereTasksInServerResponse(msg))
                    return false;

                Log.WriteLog("Beginning to save tasks data", ELogType.cCONNECT);
                List<XmlNode> lResultsNodes = Task.GetResultsNodes(msg);

                ProcessRows(lResultsNodes);
                

                Processing.Update("Updating tasks finished");
                Log.WriteLog("Finished processing of tasks updates", ELogType.cPROCESS);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5955, "A problem occurred updating the tasks from the server", ex);
            }
            // Also reached after the catch above, so true means only that sending and the task
            // check did not fail.
            return true;
        }

        public void ProcessAdminSyncUpdate(XmlNode node)
        {
            // Only a direct child named results is searched, and only its direct row children are
            // used. Without that child the call does nothing.
            XmlNode lActionNode = XMLFuncs.FindNodeNonRecursive("results", node);

            if (lActionNode != null)
            {
                List<XmlNode> lResultsNodes = XMLFuncs.FindNodesNonRecursive("row", lActionNode);
                ProcessRows(lResultsNodes);
            }
        }

        private void ProcessRows(List<XmlNode> rows)
        {
            List<Task> tasks = LoadTasks(rows);

            Processing.Update("Deleting old records");
            // This runs outside the try below, so a failure here reaches the caller without the
            // toast.
            Task.GetSQLDeleteQueriesTransactionFromServerResponse(tasks);


            try
            {
                Processing.Update("Building Queries");
                Task.GetSQLQueriesTransactionFromServerResponse(tasks);

                Log.WriteLog("Executing Insert Queries", ELogType.cCONNECT);
            }
            catch (Exception e)
            {
                // The current context is cast to an Activity so the toast can be shown to the user
                // before the failure propagates.
                Context lContext = (Android.App.Activity)AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
                Toast.MakeText(lContext, "A problem occurred updating the tasks. Please restart Connect Mobile and try again. If this persists you may need to reset the system database.", ToastLength.Long).Show();
                // Rethrown, so under Go it ends as alert 5955 and under ProcessAdminSyncUpdate it
                // reaches that method's caller.
                throw e;
            }
        }

        /// <summary>
        /// Builds one Task per row node in the given order. An empty list yields an empty list.
        /// </summary>
        private List<Task> LoadTasks(List<XmlNode> rows)
        {
            List<Task> tasks = new List<Task>();

            for (int i = 0; i < rows.Count; ++i)
            {
                tasks.Add(new Task(rows[i]));
            }           

            return tasks;
        }
    }
}
