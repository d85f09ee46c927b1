namespace Aldator.Connect.Common
{
    /// <summary>
    /// Alert codes of the list view pop-ups.
    /// </summary>
    public enum AlertCategory
    {
        PopUpError = 7082
    }
}
