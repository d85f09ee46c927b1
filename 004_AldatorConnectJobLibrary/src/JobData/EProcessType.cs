/*
 * Process steps of a job, with notSet as the zero default value.
 */
namespace Aldator.Connect.JobLibrary.JobData
{
    public enum EProcessType
    {
        notSet,
        starttravelling,
        arrived,
        signature,
        done,
        close,
        resettravel,
        jobopened,
        custom,
    }
}
