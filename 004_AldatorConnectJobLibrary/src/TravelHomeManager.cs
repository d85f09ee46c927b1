/*
 * Keeps travel-home progress in sysdir values: the current state, stored as an enum name, and the
 * time travel last started. HasUserStartedTravellingAndNotArrivedHome combines both reads and
 * treats travel as still open only on the day it began. IsAvailable reads a setting that switches
 * the feature on. The class holds no state of its own; every call goes to SysDirManager or
 * Settings.
 */
using System;
using Android.Content;
using Android.Preferences;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary
{
    public static class TravelHomeManager
    {
        /// <summary>
        /// There are three underlying values, each with extra names: closed shares StartTravel,
        /// travelling shares Arrived, and both arrived and Home share Close. Because of these
        /// aliases, Enum.ToString may write any of a value's names.
        /// </summary>
        public enum TravelHomeState {
            StartTravel,
            Arrived,
            Close,
            closed = StartTravel,
            travelling = Arrived,
            arrived = Close,
            Home = Close
        };

        private const string CURRENT_STATE_KEY = "TravelHome_State";
        private const string LAST_START_TRAVEL_DT_KEY = "TravelHome_Last_Start_Travel_DT";

        #region Public 

        public static bool IsAvailable()
        {
            try {
                Settings settings = Settings.GetSettings("IsAvailable");
                // A missing setting means unavailable, and a failed read is logged and also
                // answers false.
                return settings.GetSettingValueBoolean("TravelHomeJobAvailable", false);
            } catch(Exception e) {
                Aldator.Common.Log.WriteErrorLog(e);
                return false;
            }
        }

        /// <summary>
        /// True only when the stored state is Arrived (also named travelling) and the saved start
        /// time falls on today's date. Travel begun yesterday and never closed gives false. With no
        /// saved time, the default new DateTime() is used, which is never today.
        /// </summary>
        public static bool HasUserStartedTravellingAndNotArrivedHome()
        {
          
            bool result = false;
            if(ReadStateFromSysDir() == TravelHomeState.Arrived) {
                DateTime lastStartedTravelDT = new DateTime();
                lastStartedTravelDT = ReadStartedTravellingDTFromSysDir(lastStartedTravelDT);
                DateTime lLastStartTravelDate = lastStartedTravelDT.Date;
                DateTime currentDate = Aldator.Common.TConverting.GetCurrentDT();
                if(lLastStartTravelDate  == currentDate.Date) {
                    result = true;
                }
            }

            return result;
        }

       
        public static void SaveStartedTravellingDTToSysDir(DateTime dt)
        {
            // DateTime.ToString uses the current culture's default format, so the text must be one
            // TConverting.ToDateTime can parse when it is read back.
            SysDirManager.SaveSysdirValue(LAST_START_TRAVEL_DT_KEY, dt.ToString());
        }

        public static DateTime ReadStartedTravellingDTFromSysDir(DateTime aDefault)
        {
            DateTime result = aDefault;

            // An empty value keeps the caller's default. A failed read or parse sends alert 5922
            // and also returns the default.
            try
            {
                string d = SysDirManager.GetSysDirValue(LAST_START_TRAVEL_DT_KEY, "");
                if (d != "")
                    result = Aldator.Common.TConverting.ToDateTime(d);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5922, "A problem occurred getting the last travel home started travelling time", ex);
            }
            return result;
        }

        public static void SaveStateToSysDir(TravelHomeState state)
        {
            SysDirManager.SaveSysdirValue(CURRENT_STATE_KEY, state.ToString());
        }

        public static TravelHomeState ReadStateFromSysDir()
        {
            string state = SysDirManager.GetSysDirValue(CURRENT_STATE_KEY, "");
            // The strings must match the enum member names written by SaveStateToSysDir (each
            // state has two or three names). A missing or unknown value falls back to StartTravel.
            switch (state)
            {
                case "StartTravel":
                case "closed":
                    return TravelHomeState.StartTravel;
                case "Arrived":
                case "travelling":
                    return TravelHomeState.Arrived;
                case "Close":
                case "arrived":
                case "Home":
                    return TravelHomeState.Close;
                default:
                    return TravelHomeState.StartTravel;
            }
        }


        #endregion
    }
}
