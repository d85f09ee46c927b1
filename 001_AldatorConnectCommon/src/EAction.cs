namespace Aldator.Connect.Common
{
    /// <summary>
    /// What the app does after an alert, passed to AlertHandler.SendAlert as its Enum argument.
    /// </summary>
    public enum EAction
    {
        Continue
    }
}
