/*
 * Reads the idle-state check settings from the app's shared preferences on every access, so a
 * changed preference takes effect on the next read without any caching. Each getter asks for the
 * stored string with a default and then parses it. A stored value that fails to parse falls back
 * to that same default, so callers always get a usable number, flag or time of day.
 */
using System;

namespace Aldator.Common.DataStorage
{
    public static class IdleStateSettings
    {
        public static int MinBatteryLevel
        {
            get
            {
                string key = "setting.minbatterylevel";

                int minBatteryLevel;

                // A stored "abc" fails TryParse and yields 5, the same result as an absent key.
                if (int.TryParse(AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetString(key, "5"), out minBatteryLevel))
                    return minBatteryLevel;

                //default if settings does not contain value
                return 5;
            }
        }

        public static bool CheckIdleState
        {
            get
            {
                string key = "setting.checkidlestate";

                // The string is turned into a bool by ToBoolean, so this preference is stored as
                // text rather than as an Android boolean.
                return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetString(key, "true").ToBoolean();
            }
        }

        public static int IdleTimeoutMins
        {
            get
            {
                string key = "setting.idletimeoutmins";

                int idleTimeoutMins;

                if (int.TryParse(AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetString(key, "60"), out idleTimeoutMins))
                    return idleTimeoutMins;

                //default if settings does not contain value
                return 60;
            }
        }

        public static TimeSpan TimeBeforeCheckIdleState
        {
            get
            {
                string key = "setting.timebeforecheckidlestate";

                TimeSpan retVal;
                // TimeSpan.TryParse reads "08:00" as eight hours, but a bare "8" parses as eight
                // days, so stored values need the hours:minutes form.
                if (TimeSpan.TryParse(AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetString(key, "08:00"), out retVal))
                    return retVal;

                //default if settings does not contain value
                return new TimeSpan(8, 0, 0);
            }
        }

        public static TimeSpan TimeAfterCheckIdleState
        {
            get
            {
                string key = "setting.timeaftercheckidlestate";

                TimeSpan retVal;
                if (TimeSpan.TryParse(AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetString(key, "18:00"), out retVal))
                    return retVal;

                //default if settings does not contain value
                return new TimeSpan(18, 0, 0);
            }
        }
    }
}
