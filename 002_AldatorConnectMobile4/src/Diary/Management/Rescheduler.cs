/*
 * Sends one reschedule request for a job covering one or more period moves, then reports a message
 * and a success flag to the caller. The first constructor wraps a single move in a one-item list;
 * the second takes a prepared list. Reschedule blocks while it talks to the server, so it is run
 * on a background thread, and it reports to the caller from its finally block.
 */
using System;
using System.Collections.Generic;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Job;

namespace Aldator.ConnectMobile4.Diary.Management
{
    public class Rescheduler
    {
        #region Members

        int m_jobID;
        IReschedulerCaller m_caller;
        List<ReschedulerData> m_data = new List<ReschedulerData>();
        #endregion



        #region Methods

        public Rescheduler( int jobID, DateTime previousPeriodDT, DateTime newPeriodDT, int duration, IReschedulerCaller caller )
        {
            m_jobID = jobID;
            m_caller = caller;

            m_data.Add(new ReschedulerData()
            {
                Duration = duration,
                NewDT = newPeriodDT,
                OriginalDT = previousPeriodDT,
            });
        }

        public Rescheduler( int jobID, List<ReschedulerData> data, IReschedulerCaller caller )
        {
            m_jobID = jobID;
            m_caller = caller;
            m_data = data;
        }

        public void Reschedule()
        {
            #region Validation

            List<string> errorFeedback = new List<string>();
            string feedback = null;
            // Success needs both a delivered message and a ResultOK reply; a delivered message
            // with a failed reply leaves feedback null and success false.
            bool wasSuccessful = false;


            #endregion



            try
            {
                System.Threading.Thread.Sleep(500);
                Processing.Setup(2);
                Processing.Update("Querying server");



                // The job id goes as text, together with the whole list of moves, in one request.
                ServerResponseData data = new Reschedule(m_jobID.ToString(), m_data).SendMessage("Rescheduling job", aNow: true);

                if ( data.WasMessageSentSuccessfully() )
                {
                    if ( data.GetConnectReplyMatchingSentCommandList().ResultOK )
                    {
                        wasSuccessful = true;
                        feedback = "The " + JobNameManager.SingularName.ToLower() + " was successfully rescheduled";
                    }
                }
                else
                {
                    wasSuccessful = false;
                    errorFeedback.Add(data.GetProblemDescription());
                }



                if ( wasSuccessful )
                {
                    // Synchronization with the server happens only after a confirmed reschedule.
                    BaseHttpFuncs.SynchronizeWithServer();
                }
            }
            catch ( Exception ex )
            {
                // An exception is reported but not turned into feedback; the finally block still
                // runs and reports to the caller.
                AlertHandler.SendAlert(6735, "A problem occurred in ReschedulePeriod", ex, AlertLevel.ERROR);
            }
            finally
            {
                Processing.Complete();

                if ( wasSuccessful )
                {
                    // The reschedule cache is replaced with a new Diary-type one only on success.
                    DataContainer.RescheduleData = new RescheduleCache(RescheduleType.Diary);
                }

                if ( errorFeedback.Count > 0 )
                {
                    // Errors are joined after a header line with no trailing newline: errors A and
                    // B give the header, A and B on three lines.
                    feedback = "There was a problem resheduling the period(s):";
                    feedback += Environment.NewLine;

                    for ( int i = 0 ; i < errorFeedback.Count ; i++ )
                    {
                        feedback += errorFeedback[i];
                        if ( i != errorFeedback.Count - 1 ) { feedback += Environment.NewLine; }
                    }
                }

                // This runs on the worker thread, so the caller must switch to its UI thread
                // before touching views.
                m_caller.ReschedulerResults(feedback, wasSuccessful);
            }
        }
        #endregion
    }
}
