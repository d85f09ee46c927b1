/*
 * Slot modes for job scheduling, numbered TwoSlots 0 to MinPlusNoCallOuts 5.
 */
namespace Aldator.Connect.JobLibrary.JobData.JobScheduling
{
    public enum JobSchedulingSlotMode
    {
        TwoSlots,
        FourSlots,
        Half,
        Max,
        Min,
        MinPlusNoCallOuts
    }
}
