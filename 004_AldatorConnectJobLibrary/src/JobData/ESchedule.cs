namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// Enumeration to state whether data constitutes a 'schedule' (= a request of available times) or a 'reschedule' (selection of preferred available time). 
    /// </summary>
    public enum ESchedule
    {
        /// <summary>
        /// A request for available appointments
        /// </summary>
        Schedule,

        /// <summary>
        /// Informing the server which available appointments the user has picked and wants to finally schedule the appointment.
        /// </summary>
        ReSchedule
    }
}
