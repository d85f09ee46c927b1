/*
 * Declares a single-method contract that passes a message string to its implementer.
 */
namespace Aldator.Common.DataStorage
{
    public interface ICloseAllJobActivities
    {
        void CloseJobActivity(string message);
    }
}
