/*
 * Declares the single TravelEventSent callback that its implementers must provide.
 */
namespace Aldator.Connect.JobLibrary.JobData
{
    public interface ITravelEventSentRespondable
    {
        void TravelEventSent();
    }
}
