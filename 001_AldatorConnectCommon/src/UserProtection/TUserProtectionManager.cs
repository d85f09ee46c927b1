/*
 * Tracks the user protection mode and the next alert time in the app's shared preferences, and
 * sends START, STOP, OK and MODE messages to the server. ChangeMode compares the old and new mode
 * to decide which messages to send. Those message classes read Mode and TSettings back while they
 * are being built. The nested TSettings turns configuration values into TimeSpans per mode.
 * GetTimeForServer gives the reference time sent with START, OK and MODE: now plus the mode's
 * interval and wait period.
 */
using System;
using System.Text;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Common.Exceptions;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.Common.UserProtection.Messages;

namespace Aldator.Connect.Common.UserProtection
{
    public class TUserProtectionManager
    {
        private const String PROTECTION_MODE_KEY = "ProtectionMode";
        private const String PROTECTION_NEXT_ALERT_KEY = "ProtectionNextAlert";

        /// <summary>
        /// Set only during SendUserProtectionStopMessage for closing and low battery, and reset in
        /// its finally block. While it is true, a send leaves UrgentMessages switched off.
        /// </summary>
        private static Boolean m_doNotUseUrgentMessages = false;

        /// <summary>
        /// Both STOP and STOP_BATTERY_LOW map to the same text. Any other value throws
        /// UnknownEnumeration.
        /// </summary>
        private static String ToString(EUserProtectionMessageType aMessageType)
        {
            switch (aMessageType)
            {
				case EUserProtectionMessageType.START:
					return "Protection Start";
				case EUserProtectionMessageType.STOP:
				case EUserProtectionMessageType.STOP_BATTERY_LOW:
					return "Protection Stop";
				case EUserProtectionMessageType.OK:
					return "Protection OK";
				case EUserProtectionMessageType.MODE:
					return "Protection mode";
				default:
                    throw new UnknownEnumeration(4028, aMessageType);
            }
        }

        /// <summary>
        /// START, OK and MODE read the current Mode and GetTimeForServer while being built, so Mode
        /// must already hold the intended value. Constructing OK or MODE also rewrites Mode and
        /// NextAlert.
        /// </summary>
        private static ConnectMessage CreateUserProtectionMessage(EUserProtectionMessageType aMessageType)
        {
            TUserProtectionServerMessage lMessage = null;
            switch (aMessageType)
            {
				case EUserProtectionMessageType.START:
					lMessage = new TProtectionStart(TUserProtectionManager.TSettings.GetTimeForServer(), Mode);
					break;
				case EUserProtectionMessageType.STOP:
					lMessage = new TProtectionStop();
					break;
				case EUserProtectionMessageType.STOP_BATTERY_LOW:
					lMessage = new TProtectionStopBatteryLow();
					break;
				case EUserProtectionMessageType.OK:
					lMessage = new TProtectionOK(TUserProtectionManager.TSettings.GetTimeForServer(), Mode);
					break;
				case EUserProtectionMessageType.MODE:
					lMessage = new TProtectionModeChange(Mode, TUserProtectionManager.TSettings.GetTimeForServer());
					break;
				default:
                    throw new UnknownEnumeration(4026, aMessageType);
            }
            return lMessage.CreateMessage();
        }

        /// <summary>
        /// Returns the result of SendUserProtectionMessage, which is false if sending threw. An
        /// unknown reason throws after logging, but the finally block still clears the flag.
        /// </summary>
        public static Boolean SendUserProtectionStopMessage(EStopProtectionReason aReason)
        {
            try
            {
                Log.WriteLog("Sending user protection stop message. Reason [" + aReason.ToString() + "]", ELogType.INFO_DETAIL);

                switch (aReason)
                {
                    case EStopProtectionReason.Manual:
                        return SendUserProtectionMessage(EUserProtectionMessageType.STOP);
                    case EStopProtectionReason.ClossingApplication:
                        m_doNotUseUrgentMessages = true;
                        return SendUserProtectionMessage(EUserProtectionMessageType.STOP);
                    case EStopProtectionReason.BatteryLow:
                        m_doNotUseUrgentMessages = true;
                        return SendUserProtectionMessage(EUserProtectionMessageType.STOP_BATTERY_LOW);
                    default:
                        throw new UnknownEnumeration(4104, aReason);
                }

            }
            finally
            {
                m_doNotUseUrgentMessages = false;
            }
        }

        /// <summary>
        /// UrgentMessages is updated only after SendConnectDocument returns without throwing. A
        /// failed send is alerted and returns false, leaving UrgentMessages unchanged.
        /// </summary>
        public static Boolean SendUserProtectionMessage(EUserProtectionMessageType aMessageType)
        {
            try
            {
                Log.WriteLog("Sending user protection stop message. Type [" + aMessageType.ToString() + "]", ELogType.INFO_DETAIL);
                BaseHttpFuncs.SendConnectDocument(CreateUserProtectionMessage(aMessageType), "User Protection [" + aMessageType.ToString() + "]", SendPortMode.Normal);

                BaseHttpFuncs.ServerSynchronize.UrgentMessages = !m_doNotUseUrgentMessages;

                return true;
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(4027, "Error during sending user protection message [" + aMessageType.ToString() + "]", e, AlertLevel.Normal);
                return false;
            }
        }

        /// <summary>
        /// The new mode is stored before any message is built, so START and MODE carry the new mode
        /// and its intervals. Going from protected to Unprotected sends STOP. Going from
        /// Unprotected to protected sends START and then MODE. Going between two protected modes
        /// sends only MODE. Unprotected to Unprotected sends nothing.
        /// </summary>
        public static void ChangeMode(EProtectionMode aNewProtectionMode)
        {
            EProtectionMode lOldMode = Mode;
            Mode = aNewProtectionMode;

            Log.WriteLog("Changing user protection mode to [" + aNewProtectionMode.ToString() + "]", ELogType.INFO_DETAIL);


            if (aNewProtectionMode == EProtectionMode.Unprotected)
            {
                if (lOldMode != EProtectionMode.Unprotected)
                    SendUserProtectionMessage(EUserProtectionMessageType.STOP);
            }
            else
            {
                if (lOldMode == EProtectionMode.Unprotected)
                    SendUserProtectionMessage(EUserProtectionMessageType.START);
            }

            if (aNewProtectionMode != EProtectionMode.Unprotected)
            {
                SendUserProtectionMessage(EUserProtectionMessageType.MODE);
            }
        }

        /// <summary>
        /// Persisted as the enum name. Without a SharedPreferencesManager, reads give Unprotected
        /// and writes are dropped. A stored text that cannot be parsed falls back to Unprotected
        /// through EnumParse.
        /// </summary>
        public static EProtectionMode Mode
        {
            get 
            {
                AppStorage lAppStorage = AppStorage.GetAppStorageInstance();

                if (lAppStorage.SharedPreferencesManager == null)
                    return EProtectionMode.Unprotected;

                return (EProtectionMode) TConverting.EnumParse(lAppStorage.SharedPreferencesManager.GetString(PROTECTION_MODE_KEY, EProtectionMode.Unprotected.ToString()), EProtectionMode.Unprotected, 6012);
            }
            set 
            {
                AppStorage lAppStorage = AppStorage.GetAppStorageInstance();

                if (lAppStorage.SharedPreferencesManager == null)
                    return;

                lAppStorage.SharedPreferencesManager.PutString(PROTECTION_MODE_KEY, value.ToString());
            }
        }

        /// <summary>
        /// Unset or unavailable storage yields the default DateTime. Writes are dropped when there
        /// is no SharedPreferencesManager.
        /// </summary>
        public static DateTime NextAlert
        {
            get
            {
                AppStorage lAppStorage = AppStorage.GetAppStorageInstance();

                if (lAppStorage.SharedPreferencesManager == null)
                    return new DateTime();

                return lAppStorage.SharedPreferencesManager.GetDateTime(PROTECTION_NEXT_ALERT_KEY, new DateTime());
            }
            set
            {
                AppStorage lAppStorage = AppStorage.GetAppStorageInstance();

                if (lAppStorage.SharedPreferencesManager == null)
                    return;

                lAppStorage.SharedPreferencesManager.PutDateTime(PROTECTION_NEXT_ALERT_KEY, value); 
            }
        }

        /// <summary>
        /// The alert time plus the current mode's wait period. For example, in Work mode with
        /// default settings this is NextAlert plus 1 minute 2 seconds.
        /// </summary>
        public static DateTime NextAlertWait
        {
            get
            {
                DateTime lNextAlert = NextAlert;
                TimeSpan lWaitPeriod = TSettings.GetWaitPeriod();

                return lNextAlert.Add(lWaitPeriod);
            }
        }

        public static class TSettings
        {
            public static bool IsEnabled
            {
                get
                {
                    return Settings.GetSettings("IsEnabled").GetSettingValueBoolean("UserProtectionEnabled", false);
                }
            }

            /// <summary>
            /// With default settings, Work gives now plus 60 minutes plus 1 minute 2 seconds, and
            /// Travel gives now plus 180 plus 10 minutes. Unprotected gives now plus 30 days plus
            /// 24 hours.
            /// </summary>
            public static DateTime GetTimeForServer()
            {
                return TConverting.GetCurrentDT().Add(TUserProtectionManager.TSettings.GetInterval()).Add(TUserProtectionManager.TSettings.GetWaitPeriod());
            }

            public static TimeSpan OnSiteInterval
            {
                get
                {
                    // The setting value is taken as minutes, with a default of 60.
                    return new TimeSpan(0, Settings.GetSettings("OnSiteInterval").GetSettingValueInt("UserProtectionSiteModeInterval", 60), 0);
                }
            }

            public static TimeSpan TravelInterval
            {
                get
                {
                    return new TimeSpan(0, Settings.GetSettings("TravelInterval").GetSettingValueInt("UserProtectionTravelModeInterval", 180), 0);
                }
            }

            public static TimeSpan OnSiteWaitPeriod
            {
                get 
                {
                    // The setting value is taken as minutes, and two extra seconds are added. The
                    // default of 1 therefore gives 1 minute 2 seconds.
                    return new TimeSpan(0, Settings.GetSettings("OnSiteWaitPeriod").GetSettingValueInt("UserProtectionSiteModeOKWait", 1), 2); 
                }
            }

            public static TimeSpan TravelWaitPeriod
            {
                get 
                {
                    return new TimeSpan(0, Settings.GetSettings("TravelWaitPeriod").GetSettingValueInt("UserProtectionTravelModeOKWait", 10), 0);
                }
            }

            public static TimeSpan GetInterval()
            {
                return GetInterval(TUserProtectionManager.Mode);
            }

            /// <summary>
            /// Unprotected returns a fixed 30 days rather than a configured value. Values outside
            /// the enumeration throw UnknownEnumeration.
            /// </summary>
            public static TimeSpan GetInterval(EProtectionMode aMode)
            {
                switch (aMode)
                {
                    case EProtectionMode.Travel:
                        return TravelInterval;
                    case EProtectionMode.Work:
                        return OnSiteInterval;
                    case EProtectionMode.Unprotected:
                        return new TimeSpan(30, 0, 0, 0);
                    default:
                        throw new UnknownEnumeration(3784, aMode);
                }
            }

            public static TimeSpan GetWaitPeriod()
            {
                return GetWaitPeriod(TUserProtectionManager.Mode);
            }

            /// <summary>
            /// Unprotected returns a fixed 24 hours. Travel and Work read their configured wait
            /// periods.
            /// </summary>
            public static TimeSpan GetWaitPeriod(EProtectionMode aMode)
            {
                switch (aMode)
                {
                    case EProtectionMode.Unprotected:
                        return new TimeSpan(24, 0, 0);
                    case EProtectionMode.Travel:
                        return TravelWaitPeriod;
                    case EProtectionMode.Work:
                        return OnSiteWaitPeriod;
                    default:
                        throw new UnknownEnumeration(4037, aMode);
                }
            }
        }
    }
}
