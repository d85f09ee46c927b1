namespace Aldator.ConnectMobile4.Panic
{
    /// <summary>
    /// None is 0, so a default-initialised config value means no SMS.
    /// </summary>
    public enum ESMSMode { None, OnFail, Always }; // UI based enum for config data
}
