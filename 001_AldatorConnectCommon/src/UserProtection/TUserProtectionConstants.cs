namespace Aldator.Connect.Common.UserProtection
{
    /// <summary>
    /// Numbers may be sent or stored, so keep them fixed.
    /// </summary>
    public enum EStopProtectionReason
    {
        Manual = 0,
        ClossingApplication = 1,
        BatteryLow = 2
    }

    public enum EProtectionMode
    {
        Unprotected = 0,
        Travel = 1,
        Work = 2
    }
}
