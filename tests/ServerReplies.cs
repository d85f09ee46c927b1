using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.ServerCommunication;

namespace Aldator.Tests
{
    /// <summary>
    /// Hands a server reply to the app as the sync does with what it receives: the reply text
    /// becomes ServerResponseData, whose parts go to the handlers the app registers
    /// (DataCacheManager.AssignServerEventHandlers).
    /// </summary>
    public static class ServerReplies
    {
        public static void Process(string aModule, string aCommand1, string aJobID, string aData)
        {
            BaseHttpFuncs.AssignProcessServerResponseEvent(HttpFuncs.ProcessServerResponseEx);
            string reply = "<message type=\"Reply\"><header><sender><userid>Connect Server</userid></sender><commandlist><module>" + aModule
                + "</module><command1>" + aCommand1 + "</command1><jobid>" + aJobID + "</jobid></commandlist><result type=\"ok\"/></header>"
                + aData + "</message>";
            var data = new MobileCommunicationStatusData();
            data.ServerData = TPostMan.GetEncoding().GetBytes(reply);
            data.ResponseStatus = CommunicationStatus.Successful;
            new ServerResponseData(data, new ConnectCommandList { Module = aModule, Command1 = aCommand1, JobID = aJobID }, null, false).ProcessReplies(false);
        }

        /// <summary>A job of the sample company's "Service" template as the server sends it (JOBS|RESET).</summary>
        public static void SendJob(int aJobID, string aJobData)
        {
            Process("JOBS", "RESET", "", "<data><jobs><job><jobid>" + aJobID + "</jobid><template>Service</template><jobtitle>Annual boiler service</jobtitle>"
                + "<foreignref>ACM-" + aJobID + "</foreignref><displayjobtype>Service</displayjobtype><description>Annual service</description>"
                + "<periods><period><scheduleddt>2024-03-05T09:00:00</scheduleddt><duration>60</duration></period></periods>"
                + "<jobdata>" + aJobData + "</jobdata></job></jobs></data>");
        }
    }
}
