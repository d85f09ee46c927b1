namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// Job notification message type enumeration.
    ///
    /// This is used to define the type of notification that has happened making the app aware
    /// that data will be different on the server.  these message are sent while travelling to site.  Their acknownledgements 
    /// or nack include new time information concerning stock ETA's etc, that the app will incorporate.
    /// at a point on site it is imperative that the app has the most up to date information.
    ///
    /// the constants are written as integers rather than strings to maintain backwards compatability with previous versions of the
    /// app hence, these should never be reordered  or deleted, only added
    /// (this is if by some slim chance the server detects the connect mobile version and tests different behaviours.)
    /// </summary>
    public enum JobMessageType
    {
        Opened,
        Arrived,
        StartedTravelling,
        Done,
        /// <summary>
        /// NotSet is 4, not 0, so an unassigned field reads as Opened. New types go after NotSet so
        /// the existing numbers stay the same.
        /// </summary>
        NotSet
    }
}
