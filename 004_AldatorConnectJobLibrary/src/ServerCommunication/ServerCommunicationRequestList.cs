using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;

namespace Aldator.Connect.JobLibrary.ServerCommunication
{
    /// <summary>
    /// One instance of every request class of this library, looked up by the full command
    /// (module|command1|command2|command3, lower case) of a server reply to find the request that
    /// handles it.
    /// </summary>
    public class ServerCommunicationRequestList : List<ServerCommunicationRequest>
    {
        public ServerCommunicationRequestList()
        {
            foreach (Type type in typeof(ServerCommunicationRequest).Assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(ServerCommunicationRequest).IsAssignableFrom(type))
                    continue;

                // Only the classes built with a fixed command (a parameterless constructor) can
                // answer a reply; each full command is kept once.
                ConstructorInfo constructor = type.GetConstructor(Type.EmptyTypes);
                if (constructor == null)
                    continue;

                try
                {
                    ServerCommunicationRequest request = (ServerCommunicationRequest)constructor.Invoke(null);
                    if (Get(request.FullCommand) == null)
                    {
                        Add(request);
                    }
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(7141, "A problem occurred registering the server request [" + type.FullName + "]", ex, 2);
                }
            }
            Log.WriteLog("Server requests registered: " + Count, ELogType.Info);
        }

        /// <summary>
        /// The request for a full command, or null when none handles it.
        /// </summary>
        public ServerCommunicationRequest Get(string aFullCommand)
        {
            return this.FirstOrDefault(r => r.FullCommand == aFullCommand);
        }
    }
}
