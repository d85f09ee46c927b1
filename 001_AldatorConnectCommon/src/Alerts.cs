namespace Aldator.Connect.Common
{
    /// <summary>
    /// Alert codes of the attachment files.
    /// </summary>
    public static class Alerts
    {
        public const int FILEMANAGER_ALERT = 7076;
    }
}
