/*
 * Server processing results; ok is zero, so ok is the default value.
 */
namespace Aldator.Connect.JobLibrary.ServerCommunication
{
    public enum EServerProcessingResponseType
    {
        ok,
        fail,
        notSet,
        doAnotherPoll
    }
}
