/*
 * Handles the MESSAGE module's server messages. Each class has a parameterless constructor, so
 * ServerCommunicationRequestList creates one instance of it and matches it to a reply by full
 * command. Received stores the user messages the server pushes, then announces them. Command runs
 * each admin command left for the device. New, Reply and Read exist only so their replies are
 * recognised.
 */
using System;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.Common.UserMessages;

namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Messaging
{
    /// <summary>
    /// The MESSAGE module: user messages the server pushes (RECEIVED), admin commands left for
    /// this device (COMMAND), and the replies to the messages the user sends (NEW, REPLY, READ,
    /// built by the UserMessages classes).
    /// </summary>
    public abstract class Message : ServerCommunicationRequest
    {
        /// <summary>
        /// The module word is fixed here. Subclasses supply the other three words and pass "" for
        /// any they do not use.
        /// </summary>
        protected Message(string aCommand1, string aCommand2, string aCommand3) : base("MESSAGE", aCommand1, aCommand2, aCommand3) { }

        //-Pushed MESSAGE|RECEIVED: <messages><message>..</message></messages> for the user
        public class Received : Message
        {
            public Received() : base("RECEIVED", "", "") { }

            protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
            {
                base.Process(cmResponse, cclResponse, sentMessage);
                // A reply with no XML data does nothing beyond the base processing: no save, no
                // notification and no list refresh.
                if (cmResponse.CData.XMLData != null)
                {
                    ReceivedMessageList.SaveMessagesFromXML(cmResponse.CData.XMLData);
                    NotificationReceiver.DoProcessNotification(NotificationType.Message, cmResponse.CData.XMLData);
                    // DoRefreshMessagesList catches and alerts on any exception from the screens'
                    // handlers, so a failing screen cannot break reply processing here.
                    Admin.DoRefreshMessagesList();
                }
            }
        }

        //-Pushed MESSAGE|COMMAND: <command><text/><from/><responserequired/></command>, run here
        public class Command : Message
        {
            public Command() : base("COMMAND", "", "") { }

            protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
            {
                base.Process(cmResponse, cclResponse, sentMessage);
                try
                {
                    XmlElement data = cmResponse.CData.XMLData;
                    if (data == null)
                        return;
                    // The try wraps the whole loop, so an exception in one command stops any
                    // commands after it in the same reply.
                    foreach (XmlNode nCommand in XMLFuncs.FindNodes("command", data))
                    {
                        string text = XMLFuncs.ReadSingleNodeValue(nCommand, "text", "");
                        string from = XMLFuncs.ReadSingleNodeValue(nCommand, "from", "");
                        // A missing responserequired node reads as "N", and false is passed to
                        // ToBoolean as its fallback.
                        bool responseRequired = TConverting.ToBoolean(XMLFuncs.ReadSingleNodeValue(nCommand, "responserequired", "N"), false);
                        Log.WriteLog("Running command [" + text + "] from [" + from + "]", ELogType.Info);
                        new MessageCommand(text, from, responseRequired).Run();
                    }
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(7124, "A problem occurred running a command sent by the server", ex, 2);
                }
            }
        }

        /// <summary>
        /// These have no overrides, so their replies get only the base handling.
        /// </summary>
        public class New : Message { public New() : base("NEW", "", "") { } }
        public class Reply : Message { public Reply() : base("REPLY", "", "") { } }
        public class Read : Message { public Read() : base("READ", "", "") { } }
    }
}
