/*
 * Lists the four kinds of diary event: availability, filler, note and job.
 */
namespace Aldator.ConnectMobile4.Diary
{
    public enum DiaryEventType
    {
        Availability,
        Filler,
        Note,
        Job
    }
}
