/*
 * Progress callback: a message plus finished and success flags for each update.
 */
namespace Aldator.ConnectMobile4.Panic
{
    public interface IPanicFeedback
    {
        void UpdateProgress(string message, bool isFinished, bool wasSuccesful);
    }
}
