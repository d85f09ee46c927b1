/*
 * Declares RunWhenSettingsUpdated, the one method its implementers must provide.
 */
namespace Aldator.Connect.JobLibrary.ServerCommunication
{
    public interface IRespondToSettingsUpdate
    {
        void RunWhenSettingsUpdated();
    }
}
