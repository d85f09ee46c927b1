/*
 * Holds the one shared ServerCommunicationRequestList that ProcessServerResponseEx searches for
 * response handlers. The Communication getter creates the list on first access and returns that
 * same instance afterwards.
 */
using Aldator.Connect.JobLibrary;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.GPS.Internal;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Admin;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Job;

namespace Aldator.Connect.JobLibrary.ServerCommunication
{
    public static class ServerCommunicationManager
    {
        private static ServerCommunicationRequestList m_Communication;

        public static ServerCommunicationRequestList Communication
        {
            get
            {
                return m_Communication ?? (m_Communication = new ServerCommunicationRequestList());
            }
        }
    }
}
