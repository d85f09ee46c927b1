namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// Alert codes of the job code; each name carries its code.
    /// </summary>
    public static class AlertDefinitions
    {
        public const int ID_3218 = 3218;
        public const int ID_3352 = 3352;
        public const int ID_4278 = 4278;
        public const int ID_5039 = 5039;
        public const int ID_5741 = 5741;
        public const int ID_5772 = 5772;
        public const int ID_5773 = 5773;
        public const int ID_5774 = 5774;
        public const int ID_5775 = 5775;
    }
}
