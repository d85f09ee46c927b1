namespace Aldator.Connect.Common.UserProtection
{
    /// <summary>
    /// Numbers may be sent or stored, so keep them fixed.
    /// </summary>
    public enum EStopProtectionReason
    {
        Manual = 0,
        ClossingApplication = 1,
        BatteryLow = 2,
        // Other names the callers give these reasons.
        USER_INITIATED = Manual,
        StoppedOnClose = ClossingApplication
    }

    public enum EProtectionMode
    {
        Unprotected = 0,
        Travel = 1,
        Work = 2,
        // Other names the callers give these modes.
        Off = Unprotected,
        NOT_PROTECTED = Unprotected,
        ProtectedOnTravel = Travel,
        ProtectedWorking = Work
    }
}
