/*
 * Holds process-wide setup state and the cached server versions. Most static properties are typed
 * views over objects in the AppStorage SetUpCache; getters return null when an entry is missing or
 * has another type. Init fills the cache with fresh default instances. The two server versions are
 * cached in static fields, loaded lazily from shared preferences, written back when they change
 * and checked against MinServerVersion on each set. IsFirstServerVersionLessThanSecond does the
 * comparison behind feature checks such as IsNewStockAndDataTransferEnabled.
 */
using System;
using System.Data;
using System.Text;
using Aldator.Common;
using Aldator.Common.DataStorage;

namespace Aldator.Connect.Common
{
	public class TSetupBase
	{
		/// <summary>
		/// Null until the first successful read or set. A null read result is not remembered, so
		/// each get retries the read until a version is found.
		/// </summary>
		private static Version m_ConnectServerVersion = null;
		private static Version m_ConnectFileServerVersion = null;
		/// <summary>
		/// Shared preference keys under which the two versions are stored.
		/// </summary>
		private const  string SYDIR_CONNECTFILESERVERVERSION_NAME = "connect.fileserver.version";
		private const  string SYDIR_CONNECTSERVERVERSION_NAME = "connect.server.version";

		public static bool IsFirstServerVersionLessThanSecond(Version version1, Version version2, bool aDefault = false)
		{
			if (version1 == null || version2 == null)
			{
				Aldator.Common.Log.WriteLog("Unable to compare server versions as one / both parameters is null. Returning default value of [" + aDefault.ToString() + "]", ELogType.ErrorLog);
				return aDefault;
			}

			if (version1.Major < version2.Major)
			{
				return true;
			}

			if (version1.Major > version2.Major)
			{
				return false;
			}

			if (version1.Minor < version2.Minor)
			{
				return true;
			}

			if (version1.Minor > version2.Minor)
			{
				return false;
			}

			if (version1.Build < version2.Build)
			{
				return true;
			}

			if (version1.Build > version2.Build)
			{
				return false;
			}

			if (version1.MinorRevision < version2.MinorRevision)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// ClosingInProgressStarted fires on every change of ClosingInProgress, in either
		/// direction, with null event args; assigning the current value raises nothing.
		/// </summary>
		public class TApplicationStatus
		{
			public event System.EventHandler ClosingInProgressStarted;
			public bool BlockSyncThread = false;
			bool m_ClosingInProgress = false;

			public bool ClosingInProgress
			{
				get => m_ClosingInProgress;

				set
				{
					System.Boolean b = value;
					if (b != m_ClosingInProgress)
					{
						m_ClosingInProgress = value;
						if (ClosingInProgressStarted != null)
						{
							ClosingInProgressStarted(this, null);
						}
					}
				}
			}
		}

        /// <summary>
        /// Returns null when the cached object is absent or is not a TApplicationStatus; Format,
        /// User, Dirs, Files and Database below follow the same pattern.
        /// </summary>
        public static TApplicationStatus ApplicationStatus
        {
            get
            {
                object obj = AppStorage.GetAppStorageInstance().SetUpCache.ApplicationStatus;
                if (obj == null)
                {
                    return null;
                }

                if (obj is TApplicationStatus)
                {
                    return (TApplicationStatus)obj;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                AppStorage.GetAppStorageInstance().SetUpCache.ApplicationStatus = value;
            }
        }

		/// <summary>
		/// True when the server version is at least 1.1.5.5. An unknown version makes the
		/// comparison return its default of false, so the result is then true.
		/// </summary>
		public static bool IsNewStockAndDataTransferEnabled()
		{
			return !IsFirstServerVersionLessThanSecond(ConnectServerVersion, new Version(1, 1, 5, 5), false);
		}

		public static Version ConnectServerVersion
		{
			get
			{
				if (m_ConnectServerVersion == null)
				{
					m_ConnectServerVersion = ReadServerVersionFromRegistry(SYDIR_CONNECTSERVERVERSION_NAME);
				}

				return m_ConnectServerVersion;
			}

			// A changed value is cached and saved, and the minimum check then runs on every
			// assignment, even an unchanged one, throwing when the version is below
			// MinServerVersion. Assigning null clears the cache without writing, so the check's
			// read of ConnectServerVersion loads the stored value again.
			set
			{
				Version newValue = value;
				// Save version to sys dir
				if (newValue != m_ConnectServerVersion)
				{
					m_ConnectServerVersion = newValue;
					SaveServerVersionToRegistry(newValue, SYDIR_CONNECTSERVERVERSION_NAME);
				}

				// Check minimal supported version
				if (ConnectServerVersion < MinServerVersion)
				{
					throw new Exception("Server's version is too old:" + ConnectServerVersionStr);
				}
			}
			
		}

		public static Version ConnectFileServerVersion
		{
			get
			{
				if (m_ConnectFileServerVersion == null)
				{
					m_ConnectFileServerVersion = ReadServerVersionFromRegistry(SYDIR_CONNECTFILESERVERVERSION_NAME);
				}

				return m_ConnectFileServerVersion;
			}

			// Same caching, saving and minimum check as the ConnectServerVersion setter, applied
			// to the file server version.
			set
			{
				Version newValue = value;
				// Save version to sys dir
				if (newValue != m_ConnectFileServerVersion)
				{
					m_ConnectFileServerVersion = newValue;
					SaveServerVersionToRegistry(newValue, SYDIR_CONNECTFILESERVERVERSION_NAME);
				}

				// Check minimal supported version
				
				if (ConnectFileServerVersion < MinServerVersion)
				{
					throw new Exception("Server's version is too old:" + ConnectFileServerVersionStr);
				}
			}
		}

		/// <summary>
		/// Reads the stored string with an empty default. An empty or unparseable string yields
		/// null; any exception is alerted at level 3 and also yields null.
		/// </summary>
		private static Version ReadServerVersionFromRegistry(string key)
		{
			Version version = null;
			try
			{
				string strVersion = AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetString(key, "");

				if (strVersion == null)
				{
					Log.WriteLog("strVersion of null returned in ReadServerVersionFromRegistry", ELogType.DebugLog);
				}
				else
				{
					Log.WriteLog("strVersion of [" + strVersion + "] returned in ReadServerVersionFromRegistry", ELogType.DebugLog);
				}

				if (strVersion != "")
				{
					version = ConvertStringToVersion(strVersion);
				}
				else if (key == null)
				{
					Log.WriteLog("SYDIR_CONNECTSERVERVERSION_NAME constant is null", ELogType.DebugLog);
				}
				else
				{
					Log.WriteLog("SYDIR_CONNECTSERVERVERSION_NAME constant is [" + key + "]", ELogType.DebugLog);
				}
			}
			catch (Exception e)
			{
				AlertHandler.SendAlert(eAlerts.CONNECT_SERVER_VERSION_READ, "A problem occurred when reading the connect server version from the registry", e, AlertLevel.Lev3);
			}
			return version;
		}

		private static Version ConvertStringToVersion(string strVersion)
		{
			var indices = Aldator.Common.TextFuncs.GetIndicesOfCharWithinString(strVersion, '.');

			if (indices.Count != 3)
			{
				Log.WriteLog("Unable to convert string " + strVersion + " to a version. It is not a recognised format", ELogType.ErrorLog);
				return null;
			}

			int p1 = TConverting.ToInt(strVersion.Substring(0, indices[0]));
			int p2 = TConverting.ToInt(strVersion.Substring(indices[0] + 1, indices[1] - indices[0] - 1));
			int p3 = TConverting.ToInt(strVersion.Substring(indices[1] + 1, indices[2] - indices[1] - 1));
			int p4 = TConverting.ToInt(strVersion.Substring(indices[2] + 1));
			return new Version(p1, p2, p3, p4);
		}

		/// <summary>
		/// Stores version.ToString() under key. A null version is logged and nothing is written;
		/// storage errors become a level 3 alert.
		/// </summary>
		private static void SaveServerVersionToRegistry(Version version, string key)
		{
			try
			{
				if (version == null)
				{
					Log.WriteLog("Unable to save connect server version to database as it is null", ELogType.ErrorLog);
					return;
				}
				AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutString(key, version.ToString());
			}
			catch (Exception e)
			{
				AlertHandler.SendAlert(eAlerts.CONNECT_SERVER_VERSION_SAVE, "An error occurred when writing the connect server version to the registry", e, AlertLevel.Lev3);
			}
		}

		/// <summary>
		/// Builds a new instance on each read.
		/// </summary>
		public static Version MinServerVersion
		{
			get
			{
				// Hard-code for now - can be changed later if necessary
				return new Version(1,0,4,832);
			}
		}

		/// <summary>
		/// Get returns 'unknown' when no version is known. Set parses with the Version string
		/// constructor, which throws on a malformed string before the version setter runs.
		/// </summary>
		public static string ConnectServerVersionStr
		{
			get => ConnectServerVersion != null ? ConnectServerVersion.ToString() : "unknown";
			set => ConnectServerVersion = new Version(value);
		}

		public static string ConnectFileServerVersionStr
		{
			get => ConnectFileServerVersion != null ? ConnectFileServerVersion.ToString() : "unknown";
			set => ConnectFileServerVersion = new Version(value);
		}

		public static TFormatBase Format
        {
            get
            {
                object obj = AppStorage.GetAppStorageInstance().SetUpCache.Format;
                if (obj == null)
                {
                    return null;
                }

                if (obj is TFormatBase)
                {
                    return (TFormatBase)obj;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                AppStorage.GetAppStorageInstance().SetUpCache.Format = value;
            }
        }
        
        public static UserInfo User
        {
            get
            {
                object obj = AppStorage.GetAppStorageInstance().SetUpCache.UserInfo;
                if (obj == null)
                {
                    return null;
                }

                if (obj is UserInfo)
                {
                    return (UserInfo)obj;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                AppStorage.GetAppStorageInstance().SetUpCache.UserInfo = value;
            }
        }
                
        /// <summary>
        /// The setter is private, so within this class only Init assigns the directories.
        /// </summary>
        public static TDirectoriesBase Dirs
        {
            get
            {
                object obj = AppStorage.GetAppStorageInstance().SetUpCache.Directories;
                if (obj == null)
                {
                    return null;
                }

                if (obj is TDirectoriesBase)
                {
                    return (TDirectoriesBase)obj;
                }
                else
                {
                    return null;
                }
            }
            private set
            {
                AppStorage.GetAppStorageInstance().SetUpCache.Directories = value;
            }
        }

        /// <summary>
        /// Get current TGeneralInfoBase instance
        /// Warning. Get property returns null if TGeneralInfoBase is absent.
        /// </summary>
        public static TGeneralInfoBase GeneralInfo
        {
            get
            {
	            AppStorage storage = AppStorage.GetAppStorageInstance();
	            // Unlike the other cache-backed getters, this one also returns null when
	            // SetUpCache itself is null.
	            if ( storage.SetUpCache == null )
	            {
		            return null;
	            }

	            object obj = storage.SetUpCache.GeneralInfo;
                if (obj == null)
                {
                    return null;
                }

                if (obj is TGeneralInfoBase)
                {
                    return (TGeneralInfoBase)obj;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                AppStorage.GetAppStorageInstance().SetUpCache.GeneralInfo = value;
            }
        }

        /// <summary>
        /// Get current file size information
        /// Warning. Get property returns null if file size information is absent.
        /// </summary>
        public static TFilesBase Files
        {
            get
            {
                object obj = AppStorage.GetAppStorageInstance().SetUpCache.Files;
                if (obj == null)
                {
                    return null;
                }

                if (obj is TFilesBase)
                {
                    return (TFilesBase)obj;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                AppStorage.GetAppStorageInstance().SetUpCache.Files = value;
            }
        }
        public static TDatabasesBase Database
        {
            get
            {
                object obj = AppStorage.GetAppStorageInstance().SetUpCache.Databases;
                if (obj == null)
                {
                    return null;
                }

                if (obj is TDatabasesBase)
                {
                    return (TDatabasesBase)obj;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                AppStorage.GetAppStorageInstance().SetUpCache.Databases = value;
            }
        }

		/// <summary>
		/// Replaces directories, format, user, files, databases and application status with new
		/// default instances. GeneralInfo is not assigned here and keeps whatever the cache holds.
		/// Handlers attached to the old status object's ClosingInProgressStarted are not carried
		/// over to the new one.
		/// </summary>
		public static void Init()
        {
            Dirs = new TDirectoriesBase();
            Format = new TFormatBase();
            User = new UserInfo();
            Files = new TFilesBase();
            Database = new TDatabasesBase();
			ApplicationStatus = new TApplicationStatus();
		}
    }
}
