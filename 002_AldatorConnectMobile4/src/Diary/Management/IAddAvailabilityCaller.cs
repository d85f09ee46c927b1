/*
 * Callback for an add-availability request, reporting success and a feedback message.
 */
namespace Aldator.ConnectMobile4.Diary.Management
{
    public interface IAddAvailabilityCaller
    {
        void AddAvailabilityResult(bool wasSuccessful, string feedback);
    }
}
