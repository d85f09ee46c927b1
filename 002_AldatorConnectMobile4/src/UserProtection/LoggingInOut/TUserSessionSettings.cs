/*
 * Reads the forced log-in and forced log-out flags, each from the settings group of the same name,
 * and treats a missing value as false.
 */
using Aldator.Connect.Common;


namespace Aldator.ConnectMobile4.UserProtection.LoggingInOut
{
    public static class TUserSessionSettings
    {
        public static bool LogInForced
        {
            get
            {
                return Settings.GetSettings("LogInForced").GetSettingValueBoolean("LogInForced", false);
            }
        }

        public static bool LogOutForced
        {
            get
            {
                return Settings.GetSettings("LogOutForced").GetSettingValueBoolean("LogOutForced", false);
            }
        }
    }
}
