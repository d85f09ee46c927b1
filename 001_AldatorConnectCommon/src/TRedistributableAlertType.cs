namespace Aldator.Connect.Common
{
    public static class TRedistributableAlertType
    {
        /// <summary>
        /// Severity of an alert, passed to AlertHandler.SendAlert as its Enum argument.
        /// </summary>
        public enum EAlertSeverity
        {
            MEDIUM
        }
    }
}
