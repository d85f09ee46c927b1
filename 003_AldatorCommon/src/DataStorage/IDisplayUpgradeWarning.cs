/*
 * Declares a single-method contract that hands a message string to its implementer.
 */
namespace Aldator.Common.DataStorage
{
    public interface IDisplayUpgradeWarning
    {
        void NewUpgradeMessageReceived(string message);
    }
}
