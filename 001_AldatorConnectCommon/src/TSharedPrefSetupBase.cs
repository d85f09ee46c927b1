/*
 * Wraps the app's shared preferences store with typed accessors for string, int, bool and DateTime
 * keys, each with a default. The top-level helpers catch store exceptions, log them and return the
 * default. The nested System, Local and Server classes expose single keys as static properties.
 * Some of those go through the helpers and others call the store directly, so the latter pass
 * exceptions on. Each nested ResetAll writes defaults back for its own keys, and user identity
 * lives under five fixed keys read back into a UserInfo.
 */
using System;
using System.Text;

using Aldator.Common;
using Aldator.Common.DataStorage;


namespace Aldator.Connect.Common
{
	public static class TSharedPrefSetupBase
	{



        public static void ClearAllValues()
        {
            // Clears every key in the same store that Setting uses, so the "setting." keys are
            // removed too.
            AppStorage.GetAppStorageInstance().SharedPreferencesManager.Clear();
        }


        // Standard key get
        public static string GetKeyValue(string aKeyName, string aDefaultValue)
        {
            // Starting from the default means a store failure returns aDefaultValue after it is
            // logged.
            string result = aDefaultValue;

            try
            {
                result = AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetString(aKeyName, aDefaultValue);
            }
            catch
            {
                Log.WriteLog("A problem occurred retrieving value for key " + aKeyName + " from the registry db", ELogType.Alert);
            }

            return result;
        }


        // Standard key set
        public static void SetKeyValue(string aKeyName, string aValue)
        {
            try
            {
                AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutString(aKeyName, aValue);
            }
            catch (Exception eX)
            {
                Log.WriteLog("A problem occurred setting the registry key [" + aKeyName + "] to [" + aValue + "]: exception message: " + eX.Message, ELogType.Alert);
            }
        }


        // Standard key exists?
        public static bool DoesKeyExist(string aKeyName)
        {
            // A failed check is logged and reported as false, just like an absent key.
            bool result = false;

            try
            {
                result = AppStorage.GetAppStorageInstance().SharedPreferencesManager.DoesKeyExist(aKeyName);
            }
            catch (Exception eX)
            {
                Log.WriteLog("A problem occurred checking if the registry key [" + aKeyName + "] exists: " + eX.Message, ELogType.Alert);
            }

            return result;
        }


        #region get key value overides

        public static DateTime GetKeyValueDateTime(string aKeyName)
        {
            return (GetKeyValueDateTime(aKeyName, new DateTime()));
        }	

		public static DateTime GetKeyValueDateTime(string aKeyName, DateTime aDefaultValue)
		{
			try
			{
				// The default goes to the store as text and is parsed back with the stored value;
				// only a FormatException returns aDefaultValue directly, and other exceptions
				// propagate.
				return TConverting.ToDateTime(GetKeyValue(aKeyName, aDefaultValue.ToString()));
			}
			catch (FormatException)
			{
				return aDefaultValue;
			}
		}

		public static int GetKeyValueInt(string aKeyName)
		{
			return GetKeyValueInt(aKeyName, 0);
		}

		public static int GetKeyValueInt(string aKeyName, int aDefaultValue)
		{
			try
			{
				// Example: an absent key yields "0" for the default 0, which converts to 0; the
				// converter also gets aDefaultValue as its own fallback.
				return TConverting.ToInt(GetKeyValue(aKeyName, aDefaultValue.ToString()), aDefaultValue);
			}
			catch (FormatException)
			{
				return aDefaultValue;
			}
		}

		public static bool GetKeyValueBool(string aKeyName, bool aDefaultValue)
		{
			try
			{
                // An empty string stands in for an absent key, and aDefaultValue is passed as the
                // converter's fallback.
                return TConverting.ToBoolean(GetKeyValue(aKeyName, ""), aDefaultValue);
            }
            catch (FormatException)
            {
                return aDefaultValue;
            }
		}
		#endregion


		// User Info         
		public static void SetUserInfoIntoRegistry()
		{
            SetUserInfoIntoRegistry(TSetupBase.User);
		}

        public static void SetUserInfoIntoRegistry(UserInfo aUserInfo)
        {
            AppStorage appStorage = AppStorage.GetAppStorageInstance();
            // These keys are the ones GetUserFromRegistry reads back.
            appStorage.SharedPreferencesManager.PutString("UserID", aUserInfo.UserID);
            appStorage.SharedPreferencesManager.PutString("CompanyID", aUserInfo.CompanyID);
            appStorage.SharedPreferencesManager.PutString("ServerURL", aUserInfo.ServerURL);
            appStorage.SharedPreferencesManager.PutString("ServerPort", aUserInfo.ServerPort);
            appStorage.SharedPreferencesManager.PutBool("IsDemo", aUserInfo.IsDemo);
        }

        public static UserInfo GetUserFromRegistry()
		{
			UserInfo userInfo = new UserInfo();

            AppStorage appStorage = AppStorage.GetAppStorageInstance();
            // With no store this returns null rather than an empty UserInfo; missing keys give
            // empty strings and false.
            if (appStorage.SharedPreferencesManager == null)
            {
                return null;
            }

            userInfo.UserID = appStorage.SharedPreferencesManager.GetString("UserID", "");
            userInfo.CompanyID = appStorage.SharedPreferencesManager.GetString ("CompanyID", "");
            userInfo.ServerURL = appStorage.SharedPreferencesManager.GetString("ServerURL", "");
            userInfo.ServerPort = appStorage.SharedPreferencesManager.GetString("ServerPort", "");
            userInfo.IsDemo = appStorage.SharedPreferencesManager.GetBool("IsDemo", false);		

			return userInfo;
		}

		#region global properties
		/// <summary>
		/// Held only in memory, not in the store, so it starts false again in each new process.
		/// </summary>
		public static bool HasCompanyChanged { get; set; }
		#endregion

		public static class System
		{
            public static void ResetAll()
			{
				Log.ResetAll();
                Application.ResetAll();
			}

			public static class Application
			{
				public static void ResetAll()
				{
				}

				public static string LastRunVersion
				{
                    get { return TSharedPrefSetupBase.GetKeyValue("system.application.lastrunversion", "0.0.0.0"); }
                    set { TSharedPrefSetupBase.SetKeyValue("system.application.lastrunversion", value); }
				}
			}

			public static class Log
			{
				public static void ResetAll()
				{
					Level = 1;
				}

				public static int Level
				{
                    // Calls the store directly, so unlike GetKeyValueInt a store exception is not
                    // caught here.
                    get { return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetInt("system.log.level", 1); }
                    set { AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutInt("system.log.level", value); }
                }
			}
		}


		public static class Local
		{
            public const int    LastRunMaxPeriod = 7;

            public static void ResetAll()
			{
                // Only LastRun and the two EULA IDs are reset; ForceResetSystemDatabase and
                // SettingsLastVersionNo keep their stored values.
                LastRun = new DateTime();
				EULALastCompanyID = "";
				EULALastUserID = "";
			}

			public static DateTime LastRun 
			{
                get { return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetDateTime("local.lastrun", new DateTime()); }
                set { AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutDateTime("local.lastrun", value); }
            }

			public static bool ForceResetSystemDatabase
			{
				get { return GetKeyValueBool("local.forceresetsystemdatabase", false); }
                // Stored as "Y" or "N" text and read back through GetKeyValueBool.
                set { TSharedPrefSetupBase.SetKeyValue("local.forceresetsystemdatabase", (value == true ? "Y" : "N")); }
			}

			public static string EULALastUserID
			{
				get { return GetKeyValue("local.eulalastuser", ""); }
				set { SetKeyValue("local.eulalastuser", value); }
			}


			public static string EULALastCompanyID
			{
				get { return GetKeyValue("local.eulalastcompanyid", ""); }
				set { SetKeyValue("local.eulalastcompanyid", value); }
			}

			public static string SettingsLastVersionNo
			{
				get { return GetKeyValue("local.settingslastversionno", ""); }
				set { SetKeyValue("local.settingslastversionno", value); }
			}

            public static bool LastRunTooLongAgo
            {
                get 
                {
                    DateTime lastRun = LastRun;
                    // An unset LastRun (DateTime.MinValue) or any time up to the cutoff counts as
                    // no real run, so the result is false.
                    if (lastRun > new DateTime(2010, 12, 31))
                    {
                        // Example: a last run 8.5 days ago gives true, while exactly 7 days gives
                        // false.
                        return ((TConverting.GetCurrentDT() - lastRun).TotalDays > 7) ? true : false;
                    }
                    return false;
                }
            }
		}
		
		public static class Server
		{
			public static void ResetAll()
			{
				Jobs.ResetAll();
				SysEvents.ResetAll();
				// After this reset Updated is DateTime.MinValue, so NeedToUpdate reports true on
				// the next check.
				SystemTime.Updated = new DateTime();
			}

			public static class SystemTime
			{
				public static DateTime Updated
				{
					get { return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetDateTime("server.systemtime.updated", new DateTime()); }
					set { AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutDateTime("server.systemtime.updated", value); }
				}

				public static bool NeedToUpdate
				{
					// The absolute value makes a stored time more than 45 minutes in the future
					// count too: 30 minutes either way gives false, and 50 gives true.
					get { return Math.Abs((TConverting.GetCurrentDT() - Updated).TotalMinutes) > 45 ? true : false; }
				}
			}

			public static class SysEvents
			{
				public static void ResetAll()
				{
					LastCallSent = new DateTime();
				}

				public static DateTime LastCallSent
				{
					get { return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetDateTime("server.sysevents.lastcallsent", new DateTime()); }
					set { AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutDateTime("server.sysevents.lastcallsent", value); }
				}
			}

			public static class Jobs
			{
				public static void ResetAll()
				{
					AllDownloaded = false;
				}

				public static bool AllDownloaded
				{
					get { return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetBool("server.jobs.alldownloaded", false); }
					set { AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutBool("server.jobs.alldownloaded", value); }
				}
			}
		}
	}
}
