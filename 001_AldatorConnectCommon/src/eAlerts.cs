namespace Aldator.Connect.Common
{
    /// <summary>
    /// Alert codes of the sysdir table and the stored server version (7060 to 7069).
    /// </summary>
    public static class eAlerts
    {
        public const int SYS_DIR_VALUE_PROBLEM = 7060;
        public const int SYS_DIR_VALUE_PROBLEM_PREFIX = 7061;
        public const int SYS_DIR_VALUE_ITEMS_PREFIX = 7062;
        public const int SYSDIR_DOES_NAME_EXIST = 7063;
        public const int SYSDIR_UPDATE_VALUE = 7064;
        public const int SYSDIR_INSERT_VALUE = 7065;
        public const int SYS_DIR_DELETE_NAME = 7066;
        public const int SYS_DIR_DELETE_PREFIX = 7067;
        public const int CONNECT_SERVER_VERSION_READ = 7068;
        public const int CONNECT_SERVER_VERSION_SAVE = 7069;
    }
}
