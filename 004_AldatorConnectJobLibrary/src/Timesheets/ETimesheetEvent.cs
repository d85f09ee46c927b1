namespace Aldator.Connect.JobLibrary.Timesheets
{
    // As new values are added, append, making sure not to change existing values.
    // the server and the app need to follow the same logic, so please don't change the logic here for internal "optimisations"
    public enum ETimesheetEvent
    {
        /// <summary>
        /// Unknown is 0, so it is the value of any unassigned event.
        /// </summary>
        Unknown,
        ApplicationRun,
        ApplicationClosed,
        JobLoaded,
        JobDone,
        JobStartTraveling,
        JobArrived,
        JobClosed,
        HomeStartTravelling,
        HomeArrived,
        AvailabilityStart,
        AvailabilityEnd,
        RecorderStart,
        /// <summary>
        /// New events go after RecorderEnd, which is 13. Inserting one earlier shifts every later
        /// value.
        /// </summary>
        RecorderEnd,
        // Other names of the events above, as some callers write them.
        OPEN = ApplicationRun,
        LogOut = ApplicationClosed,
        StartHomeTravel = HomeStartTravelling,
        EndHomeTravel = HomeArrived,
        TravelHomeArrived = HomeArrived
    }
}
