namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// Interface of a class that will respond to a process that retrieves attachments from a
    /// server storage area and saves them to a local store before
    /// calling the method Finished
    /// </summary>
    public interface IAttachmentsFromServerCallBack
    {
        /// <summary>
        /// Takes no arguments, so the implementer must find the saved attachments itself.
        /// </summary>
        void AttachmentsFromServerFinished();
    }
}
