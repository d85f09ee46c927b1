/*
 * Chooses which number the job icon shows: none, all jobs, or today's jobs.
 */
namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    public enum EJobIconNumberDisplayMode { NoNumber, AllJobs, TodaysJobs }
}
