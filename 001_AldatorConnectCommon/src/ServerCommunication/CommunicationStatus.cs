using System;

namespace Aldator.Connect.Common.ServerCommunication
{
    public enum AuthorisationLevel
    {
        /// <summary>
        /// Stored as numbers, so the values must not change.
        /// </summary>
        Level1 = 0,
        Level2 = 1
    }

    /// <summary>
    /// Numeric values may be persisted or compared, so append new members and never renumber.
    /// </summary>
    public enum CommunicationStatus
    {
        NotSet = 0,
        Successful = 1,
        CommBlockedByAnotherThread = 2,
        CommBlockedUnknownReason = 3,
        EmptyResponse = 4,
        TimedOut = 5,
        ServerBusy503 = 6,
        RemoteNameNotResolved = 7,
        UnableConnectToRemoteServer = 8,
        UnexpectedError = 9,
        UnableReadDataTransportConnection = 10,
        CouldNotEstablishConnectionToNetwork = 11,
        BadRequest400 = 12,
        UnIdentifiedProblem = 13,
        URIError = 14,
        InternalServerError = 15,
        SocketException = 16,
        RequestAborted = 17,
        GateWayTimeout504 = 18,
        NetworkUnreachable = 19,
        ReceiveFailure = 20,
        ConnectFailure = 21,
        OutOfMemory = 22,
        NameResolutionFailure = 23,
        NotFound404 = 24,
        NonConnectMessage = 25,
        ClientEncodingError = 26,
        ClientXMLError = 27,
        FilePortError = 28,
        // Another name the callers give this value.
        StatusOK = Successful
    }


    /// <summary>
    /// Which kind of data was backed up, either an outgoing message or a reply.
    /// </summary>
    public enum BackedUpDataCategory
    {
        Message = 0,
        Reply = 1
    }

    public enum SendPortMode
    {
        Normal = 0,
        FilePort = 1,
        // Other names the callers give the two ports; the One Office Stock ones go by the file port.
        ConnectPort = Normal,
        DefaultPort = Normal,
        Default = Normal,
        LOWPRIORITY = Normal,
        NOTSET = Normal,
        LIVE = Normal,
        DetectAndSearch = Normal,
        ClearServer = FilePort,
        SendPort = FilePort,
        Secure = FilePort
    }

    public interface ICommunicationStatusData
    {
        /// <summary>
        /// true - the last response received was a connect reply or a receive error occurred when trying to read the response
        /// </summary>
        bool IsConnectReply { get; set; }
        long ContentLengthFromHeader { get; set; }
        DateTime DTReceived { get; set; }
        Exception Ex { get; set; }
        string ExceptionAdditionalInfo { get; set; }
        string GUID { get; set; }
        bool IsMessageLengthDifferentToHeaderLength { get; set; }
        TSendHTTPPostRespondDetails RespondDetails { get; set; }
        CommunicationStatus ResponseStatus { get; set; } 
        byte[] ServerData { get; set; }
        string ServerDataAsString { get; }
    }
}
