using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using Aldator.Common;

namespace Aldator.Connect.Common.ServerCommunication
{
    /// <summary> This class represents the information returned from the server, and handles extraction of the data </summary>
    public class ServerResponseData
    {
        #region 'GetSet' Methods

        private bool m_deleteMessage; 
        /// <summary> Set this property to true to remove the message from the queue on the device </summary>
        public bool DeleteMessage { get { return m_deleteMessage; } set { m_deleteMessage = value;} }

        private ICommunicationStatusData m_responseData; 
        /// <summary> The response data, from the call to the server </summary>
        public ICommunicationStatusData ResponseData { get { return m_responseData; } private set { m_responseData = value; } }

        private bool m_isDataPresent; 
        /// <summary> True if the server sent some data back. </summary>
        public bool IsDataPresent { get { return m_isDataPresent; } private set { m_isDataPresent = value; } }

        private ConnectCommandList m_requestCommandList; 
        /// <summary> The command list for the request, e.g. Comments|Add </summary>
        public ConnectCommandList RequestCommandList { get { return m_requestCommandList; } private set { m_requestCommandList = value; } }

        private ConnectMessage m_sentMessage; 
        /// <summary> The message sent to the server </summary>
        public ConnectMessage SentMessage { get { return m_sentMessage; } private set { m_sentMessage = value; } }

        private List<ServerResponseItem> m_serverResponses = new List<ServerResponseItem>(); 
        /// <summary> The replies from the server </summary>
        public List<ServerResponseItem> ServerResponses { get { return m_serverResponses; } private set { m_serverResponses = value; } }
        #endregion
        #region 'Constructors'

        /// <summary> Creates a 'ServerResponseData' object </summary>
        /// <param name="communicationStatusData">Communication data from a call to the server</param>
        /// <param name="backDataUp">True to backup the data to disk</param>
        public ServerResponseData(ICommunicationStatusData communicationStatusData, bool backDataUp)
        {
            BuildServerResponseData(communicationStatusData, backDataUp);
        }

        /// <summary> Creates a 'ServerResponseData' object </summary>
        /// <param name="communicationStatusData">Communication data from a call to the server</param>
        /// <param name="requestCommandList">The command list for the request, e.g. Comments|Add</param>
        /// <param name="sentMessage">The message sent to the server</param>
        /// <param name="backDataUp">True to backup the data to disk</param>
        public ServerResponseData(ICommunicationStatusData communicationStatusData, ConnectCommandList requestCommandList, ConnectMessage sentMessage, bool backDataUp)
        {
            BuildServerResponseData(communicationStatusData, backDataUp);
            SentMessage = sentMessage;
            RequestCommandList = requestCommandList;
        }

        private void BuildServerResponseData(ICommunicationStatusData communicationStatusData, bool backDataUp)
        {
            ResponseData = communicationStatusData;

            if (ResponseData == null)
            { 
                // When trying to use a port not supplied
                IsDataPresent = false;
                Log.WriteLog("Server response data is null - most likely a file port problem", ELogType.GENERAL_LOG);
                return;
            }
            IsDataPresent = m_responseData.ServerDataAsString.Length >= 32;


            var dataExtracted = false;
            if (ResponseData.IsConnectReply)
            {   // This is an acceptable reply - try to extract some data
                if (communicationStatusData.ContentLengthFromHeader > 0)
                {   // Length is in the header - does it match?
                    if (!communicationStatusData.IsMessageLengthDifferentToHeaderLength)
                    {   // Can extract the data knowing no part is missing
                        ExtractData(backDataUp);
                        dataExtracted = true;
                    }
                }
                else if (IsDataPresent)
                {   // Just extract what we've got, length unchecked
                    ExtractData(backDataUp);
                    dataExtracted = true;
                }
            }
            if (!dataExtracted)
            {
                if ( ( communicationStatusData.ResponseStatus == CommunicationStatus.Successful ) )
                {
                    communicationStatusData.ResponseStatus = CommunicationStatus.EmptyResponse;
                }
            }

        }

        #endregion
        #region 'Methods'

        private void ExtractData(bool backDataUp)
        {
            var successful = false;
            try
            {
                var messages = Regex.Split(ResponseData.ServerDataAsString, "<>", RegexOptions.Compiled);

                var index = 0;
                foreach (var messageStr in messages)
                {
                    var response = new ServerResponseItem(messageStr, this, index);
                    ServerResponses.Add(response);
                    index++;

                    if (backDataUp)
                    {   // Back-up server reply
                        MessageBackUpManager.SaveReply(response, m_responseData, messageStr);
                    }
                }
                successful = true;
            }
            catch (Exception ex)
            {
                if (TSetupBase.GeneralInfo.IsBetaVersion)
                {
                    AlertHandler.SendAlert(5532, "A problem occurred extracting the data from a message", ex);
                }
                else
                {
                    Log.WriteLog("A problem occurred extracting the data from a message", ELogType.EXCEPTION);
                    Log.WriteErrorLog(ex);
                }
            }
            finally
            {
                if ((successful) && (backDataUp))
                {
                    MessageBackUpManager.DeleteMessage(m_responseData.GUID);
                }
            }
        }

        /// <summary> Does at least one of the replies contain the request command list? </summary>
        public bool IsRequestCommandListPresentInAtLeastOneReply()
        {
            foreach (var response in ServerResponses)
            {
                if (response.ReturnedData.CHeader.CCommandList.CompareCommandList(RequestCommandList))
                {   // We found a matching command list - message can be considered received and handled
                    return true;
                }
            }
            return false;
        }

        /// <summary> Returns the first connect reply that has matching command list to the one sent </summary>
        public ConnectMessage GetConnectReplyMatchingSentCommandList()
        {
            var response = GetServerResponseMatchingSentCommandList();

            if (response != null)
            {
                return response.ReturnedData;
            }
            return null;
        }

        public ServerResponseItem GetServerResponseMatchingSentCommandList()
        {
            foreach (var response in ServerResponses)
            {
                if (response.ReturnedData.CHeader.CCommandList.CompareCommandList(RequestCommandList))
                {   // We found a matching command list - message can be considered received and handled
                    return response;
                }
            }
            return null;
        }


        public bool WasMessageSentSuccessfully()
        {
            if (!DidServerReturnAnything())
            {   // Nothing returned - no need to bother processing further
                return false;
            }
            if ( AreThereMoreThanNOfGivenServerResult(0, ConnectMessageHeader.EResultType.error))
            {   // There's been an error - message not sent successfully
                return false;
            }
            if (!IsRequestCommandListPresentInAtLeastOneReply())
            {   // None of the received commmands match the sent one - SQL error is a good example of this
                return false;
            }
            return true;
        }
        public string GetProblemDescription()
        {
            if (!DidServerReturnAnything())
            {   // Message not sent successfully because communication didn't work
                if (m_responseData == null)
                {   // When trying to use a port not supplied
                    return "Server did not return any data, no communication data";
                }
                if (m_responseData.ResponseStatus != CommunicationStatus.Successful )
                {
                    return "Server did not return any data, communication status [" + m_responseData.ResponseStatus.ToString() + "]";
                }
                return "Server did not return enough data - only [" + m_responseData.ServerDataAsString.Length.ToString() + "] chars";
            }

            var description = new StringBuilder();
            foreach (var response in ServerResponses)
            {   // See if it is an error result
                if (response.ReturnedData.CHeader.ResultType != ConnectMessageHeader.EResultType.ok)
                {
                    description.Append("Server replied with [" + response.ReturnedData.CHeader.ResultType.ToString() + "], message [" + response.ReturnedData.CHeader.Result + "]");
                }
            }
            return description.ToString();
        }

        public bool AreThereMoreThanNOfGivenServerResult(int N, ConnectMessageHeader.EResultType serverResult)
        {
            var count = 0;
            foreach (var response in ServerResponses)
            {   // See if it is an error result
                if (response.ReturnedData.CHeader.ResultType==serverResult)
                {
                    count++;
                }
            }
            return count > N;
        }
        
        public bool AreThereMoreThanNOfGivenRespondCode(int N, EServerRespondCode respondCode)
        {
            var count = 0;
            foreach (var response in ServerResponses)
            {   // See if it is an error result
                if (response.ReturnedData.CHeader.GetRespondCode() == respondCode)
                {
                    count++;
                }
            }
            return count > N;
        }

        public bool DoesMessageNeedToBeResent()
        {
            return 
                (!IsRequestCommandListPresentInAtLeastOneReply()) ||
                (AreThereMoreThanNOfGivenServerResult(0,ConnectMessageHeader.EResultType.error)) ||
                (m_responseData.ResponseStatus != CommunicationStatus.Successful) ||
                (!IsDataPresent) ||
                ( (AreThereMoreThanNOfGivenRespondCode ( 0 , EServerRespondCode.DIFFERENT_MESSAGE_HAS_BEEN_RECEIVED_ALREADY_WITH_THIS_MESSAGE_ID) ) );               
        }

        public bool DoesMessageIDNeedToBeReset()
        {
            if ( !DidServerReturnAnything() )
            {
                return false;
            }
            return 
                (!IsRequestCommandListPresentInAtLeastOneReply()) ||
                (AreThereMoreThanNOfGivenServerResult(0,ConnectMessageHeader.EResultType.error)) ||
                ( (AreThereMoreThanNOfGivenRespondCode ( 0 , EServerRespondCode.DIFFERENT_MESSAGE_HAS_BEEN_RECEIVED_ALREADY_WITH_THIS_MESSAGE_ID) ) );               
        }

        public bool DidServerReturnAnything()
        {
            return 
                (m_responseData != null) && 
                (m_responseData.ResponseStatus == CommunicationStatus.Successful) && 
                (IsDataPresent);
        }

        public void ProcessReplies (bool backDataUp)
        {
            var settingsReplyIndex = GetIndexOfMessageInMessageList(API.Modules.admin.ToString(), "settings", "", "");

            // So the settings msg may be first inside the Multi-Message. It has to be processed before every other reply though:
            var messageIndex = -1;
            foreach (var response in ServerResponses)
            {
                messageIndex++;
                if (messageIndex==settingsReplyIndex)
                {
                    continue;
                }
                ProcessReply(response, backDataUp);
            }
            if (settingsReplyIndex != -1)
            {
                ProcessReply(ServerResponses[settingsReplyIndex], backDataUp);
            }
        }

        private void ProcessReply( ServerResponseItem response, bool backDataUp )
        {
            try
            {
                if ((response.ReturnedData.CHeader.ResultType == ConnectMessageHeader.EResultType.ok) ||
                    (response.ReturnedData.CHeader.ResultType == ConnectMessageHeader.EResultType.notok))
                {
                    BaseHttpFuncs.DoProcessServerResponse(response.ReturnedData, response.ReturnedData.CHeader.CCommandList, SentMessage);
                }
                if (backDataUp)
                {   // Back-up server reply
                    MessageBackUpManager.DeleteReply(response.Id, m_responseData.GUID);
                }
            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert(5461, @"A problem occurred processing server response [" + response.ReturnedData.CHeader.CCommandList.GetFullCommand() + "]", ex, 5);
            }
        }
        
        private int GetIndexOfMessageInMessageList( string module , string command1 , string command2 , string command3 )
        {
            var returnIndex = -1;
            try
            {
                for (var index = 0; index < ServerResponses.Count; index++)
                {
                    var commandList = ServerResponses[index].ReturnedData.CHeader.CCommandList;
                    if ( (commandList.Module.ToLower() == module.ToLower()) &&
                         (commandList.Command1.ToLower() == command1.ToLower()) &&
                         (commandList.Command2.ToLower() == command2.ToLower()) &&
                         (commandList.Command3.ToLower() == command3.ToLower()) )
                    {
                        returnIndex = index;
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert(5460, @"A problem occurred finding a message with command list [" + module + "|" + command1 + "|" + command2 + "|" + command3 + "]", ex, 3);
            }
            return returnIndex;
            
        }

        private static List<string> m_displayedMessages = new List<string>(); 
        public static List<string> DisplayedMessages 
        {
            get
            {
                if (m_displayedMessages == null)
                {
                    m_displayedMessages = new List<string>();
                }
                return m_displayedMessages;
            }
            set { m_displayedMessages = value; } 
        }
        public static void ClearDisplayedMessages()
        {
            DisplayedMessages = new List<string>();
        }
        
        public void ProcessErrors()
        {
            foreach (var response in ServerResponses)
            {
                response.ProcessError();
            }
        }
        #endregion
        #region 'Inner Class'

        /// <summary> A single reply from the server </summary>
        public class ServerResponseItem
        {
            #region 'GetSet' Methods
            
            private ConnectMessage m_returnedData; 
            /// <summary> The information returned from the server </summary>
            public ConnectMessage ReturnedData { get { return m_returnedData; } private set { m_returnedData = value; } }

            private int m_id; 
            /// <summary> The number of this reply, starting at 0 </summary>
            public int Id { get { return m_id; } set { m_id = value; } }

            /// <summary> Unique part of the name of this reply's backup file </summary>
            public string BackupGUID { get; } = Guid.NewGuid().ToString();
            #endregion
            #region 'Constructors'

            /// <summary> Creates a 'ServerResponseItem' object </summary>
            /// <param name="messageString">The message returned from the server</param>
            public ServerResponseItem(string messageString, ServerResponseData parentData, int id )
            {
                Id = id;

                string fixedMessageString = messageString.Trim();

                ReturnedData = new ConnectMessage();
                var reader = new XmlDocument();
                reader.LoadXml(fixedMessageString);
                ReturnedData.LoadFromXML(reader.DocumentElement);
                
                if (parentData.ResponseData.RespondDetails != null)
                {
                    ReturnedData.ServerTime = parentData.ResponseData.RespondDetails.TimeOnServer;
                }

                SaveServerVersion();
            }

            private void SaveServerVersion()
            {
                try
                {
                    string senderID = ReturnedData.CHeader.CSender.UserID;
                    if ( senderID.ToLower() == @"connect file server" )
                    {
                        TSetupBase.ConnectFileServerVersionStr = ReturnedData.CHeader.CSender.Version;
                    }
                    else if (senderID.ToLower() == @"connect server")
                    {
                        TSetupBase.ConnectServerVersionStr = ReturnedData.CHeader.CSender.Version;
                    }
                }
                catch ( Exception ex)
                {
                    Log.WriteLog("A problem occurred saving the server version", ELogType.EXCEPTION);
                    Log.WriteErrorLog(ex);
                }
            }

            #endregion
            #region 'Methods'
                      
            public static bool HideServerErrorMessages { get; set; }

            public void ProcessError()
            {   // Should a message be displayed to the user?
                if (ReturnedData.CHeader.ResultType == ConnectMessageHeader.EResultType.ok)
                {
                    Log.WriteLog(@"Server response [" + ReturnedData.CHeader.CCommandList.GetFullCommand() + "] returned status [ok]", ELogType.GENERAL_LOG);
                    return;
                }

                var wasMessageDisplayed = false;

                // There's a problem - do we need to display the message to the user?
                if (ReturnedData.CHeader.Display 
                    && (HideServerErrorMessages==false)
                    && ( !ServerResponseData.m_displayedMessages.Contains(ReturnedData.CHeader.Result.ToLower() ) ) )
                {
                    ServerResponseData.m_displayedMessages.Add(ReturnedData.CHeader.Result.ToLower());

                    wasMessageDisplayed = true;

                    var context = Aldator.Common.DataStorage.AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;

                    if ( ( context != null ) && ( context is Android.App.Activity ) )
                    {
                        MessageBox.Show( ReturnedData.CHeader.Result , "Comm Feedback" , context );
                    }
                }


                Log.WriteLog(@"Server response [" + ReturnedData.CHeader.CCommandList.GetFullCommand() + "] gave a problem. Error message [" + ReturnedData.CHeader.Result + "] was " + (wasMessageDisplayed ? "" : "not ") + "displayed to the user. Message status = [" + ReturnedData.CHeader.ResultType.ToString() + "]", ELogType.GENERAL_LOG);
            }
            #endregion
        }
        #endregion
    }

}
