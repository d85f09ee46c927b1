/*
 * Callback for a reschedule; feedback comes before the success flag, unlike AddAvailabilityResult.
 */
namespace Aldator.ConnectMobile4.Diary.Management
{
    public interface IReschedulerCaller
    {
        void ReschedulerResults(string feedback, bool wasSuccessful);
    }
}
