/*
 * Sends either a single reply or a list of new messages on a background thread. It then tells the
 * user whether the send went through and closes the activity that started it. Progress display,
 * toasts and closing the activity are posted to the activity's UI thread, while network and
 * database work stay on the background thread. After sending, it waits for the server sync and
 * counts queue rows whose description starts with the text for this kind of send. An empty count
 * means the send went through; any matching rows mean the messages stay queued for later.
 */
using Android.Content;
using Android.Views;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.Common.UserMessages;
using Aldator.Common;
using Android.Widget;
using Android.Content.PM;
using Android.App;
using Android.Webkit;
using Android.Graphics;

namespace Aldator.ConnectMobile4.UserMessages
{
    public class SendMessage
    {
        private ReplyMessage m_replyMessage;
        /// <summary>
        /// Set only by the list constructor; when m_replyMessage is set, this stays null and the
        /// reply path is taken.
        /// </summary>
        private List<Connect.Common.UserMessages.NewMessage> m_newMessages;
        private Activity m_activity;

        public SendMessage(ReplyMessage reply, Activity activity)
        {
            this.m_replyMessage = reply;
            this.m_activity = activity;
        }

        public SendMessage(List<Connect.Common.UserMessages.NewMessage> messages, Activity activity)
        {
            this.m_newMessages = messages;
            this.m_activity = activity;
        }

        public void Send()
        {
            // Send returns at once; all remaining work, including finishing the activity, happens
            // on this thread.
            Thread sendingThread = new Thread(this.SendThreaded);
            sendingThread.Start();
        }

        private void SendThreaded()
        {
            try
            {
                Thread.Sleep(500);
                ActivitySupport.RunOnActivityThread(m_activity,
                    () =>
                    {
                        Aldator.Common.Processing.Setup(3);
                        Aldator.Common.Processing.Update("Sending reply");
                    });

                string sendingToString = "";

                if (this.m_replyMessage != null)
                {
                    // With a recipient of 42 the prefix is "Sending reply to 42", so the queue
                    // check below only counts entries for replies to that recipient.
                    sendingToString = "Sending reply to " + m_replyMessage.To;
                    this.m_replyMessage.SendToServer();
                }
                else
                {
                    sendingToString = "Sending message to ";
                    foreach (Connect.Common.UserMessages.NewMessage message in this.m_newMessages)
                    {
                        // Each message is sent with false passed in, and a single
                        // SynchronizeWithServer call follows once the loop ends.
                        message.SendToServer(false);
                    }
                    BaseHttpFuncs.SynchronizeWithServer();
                }

                Thread.Sleep(1000);
                if (BaseHttpFuncs.SyncThread != null)
                {
                    // Waits at most 30 seconds for a running sync thread; after that the queue is
                    // checked whether or not the sync has finished.
                    BaseHttpFuncs.SyncThread.Join(30000);
                }

                // A prefix LIKE match, so queued entries left from earlier sends with the same
                // prefix are also counted.
                string strSQL = "SELECT COUNT(*) FROM queue WHERE description LIKE '"
                    + DatabaseSQLite.Sanitize(sendingToString) + "%';";
                DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, strSQL);
                int numFound = TConverting.ToInt(dt.Rows[0][0].ToString());
                string feedback;
                // A count of zero means no matching entry is left in the queue.
                if (numFound == 0)
                {
                    feedback = "The message was sent successfully";
                }
                else
                {
                    feedback = "The message could not be sent at the moment. It will be sent at the next opportunity.";
                }
                ActivitySupport.RunOnActivityThread(m_activity,
                    () =>
                    {
                        Processing.Complete();
                    });

                // The pauses space out the progress close, the toast and the activity finish, so
                // each step is visible before the next one.
                Thread.Sleep(1000);
                ActivitySupport.RunOnActivityThread(m_activity,
                    () =>
                    {
                        Toast.MakeText(m_activity, feedback, ToastLength.Long).Show();
                    });

                Thread.Sleep(1000);
                ActivitySupport.RunOnActivityThread(m_activity,
                    () =>
                    {
                        m_activity.Finish();
                    });                
            }
            catch (Exception ex)
            {
                // Any failure raises alert 6526. In that case the activity is not finished by this
                // method, and the progress display is not completed here if the failure happened
                // before that step.
                Connect.Common.AlertHandler.SendAlert(6526, "A problem occurred sending a reply.", ex, Connect.Common.EAction.Continue);
            }
        }
    }
}
