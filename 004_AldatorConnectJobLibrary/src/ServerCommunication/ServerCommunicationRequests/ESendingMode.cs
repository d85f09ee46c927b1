/*
 * Sending modes; Immediate is an alias of Now, both equal to 1.
 */
namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests
{
    public enum ESendingMode
    {
        Later,
        Now,
        ASAP,
        Immediate = Now
    }
}
