using System;
using System.Collections.Generic;
using System.Threading;

using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.ServerCommunication;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Availability;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Messaging;

namespace Aldator.ConnectMobile4.Diary.Management
{
    /// <summary>
    /// This class is in charge of adding availability and dispaying progress updates.
    /// </summary>
    public class AddAvailability
    {
        #region Variable Declaration
        private AddAvailabilityData m_data;

        // The activity calling the class must implement this interface.
        private IAddAvailabilityCaller m_caller;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data"></param>
        /// <param name="caller"></param>
        public AddAvailability(AddAvailabilityData data, IAddAvailabilityCaller caller)
        {
            this.m_data = data;
            this.m_caller = caller;
        }

        /// <summary>
        /// Adds availability.
        /// </summary>
        public void Add()
        {
            // We create a list of errors since it can stop at multiple places.
            List<string> errors = new List<string>();
            string result = null;
            bool resultOk = false;

            try
            {
                // We make sure the UI is in the loading screen.
                Thread.Sleep(500);

                // First run the communication request.
                Processing.Setup(2);
                Processing.Update("Querying server");

                Modify data = new Modify(this.m_data);
                // The send runs on the calling thread, so Add must not be called from the UI
                // thread.
                ServerResponseData responseData = data.SendMessage("Adding availability", true);

                // Check if the connection was ok.
                if (responseData.WasMessageSentSuccessfully())
                {
                    // The reply tells us if the modify went ok.
                    if (responseData.GetConnectReplyMatchingSentCommandList().ResultOK == true)
                    {
                        // Wall is clear so we send the synchronization.
                        resultOk = true;
                        result = "The availability was successfully added";
                    }
                }
                else
                {
                    resultOk = false;
                    errors.Add(responseData.GetProblemDescription());
                }
                
                // We synchronize if nothing failed with the first request.
                if (resultOk)
                {
                    // Synchronize the data with local download queues in mind
                    BaseHttpFuncs.SynchronizeWithServer();
                }
            }
            catch (Exception ex)
            {
                // An exception adds nothing to errors, so the caller gets false and a null
                // message.
                AlertHandler.SendAlert(6741, "A problem occurred in AddAvailability", ex, 2);
            }
            finally
            {
                Processing.Complete();

                // If we had an error we send that to the top.
                if (errors.Count > 0)
                {
                    result = "There was a problem adding the availability:";
                    result += Environment.NewLine;

                    for (int i = 0; i < errors.Count; i++)
                    {
                        result += errors[i];

                        // We add a new line.
                        if (i != errors.Count - 1)
                        {
                            result += Environment.NewLine;
                        }
                    }
                }

                // Always reports back, even after an exception, in which case resultOk is false
                // and result is null.
                m_caller.AddAvailabilityResult(resultOk, result);
            }
        }
    }
}
