/*
 * Exposes a read-write LoadJobClicked flag on whatever implements job loading.
 */
namespace Aldator.ConnectMobile4.JobActivities
{
    public interface IJobLoader
    {
        bool LoadJobClicked { get; set; }
    }
}
