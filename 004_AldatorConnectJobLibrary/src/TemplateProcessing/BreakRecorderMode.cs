/*
 * Break recorder modes, numbered OutsideOfAJob 0 to RecordingBreak 5.
 */
namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public enum BreakRecorderMode
    {
        OutsideOfAJob,
        TravellingInAJob,
        ArrivedAtAJob,
        NotApplicable,
        JOB,
        RecordingBreak
    }
}
