/*
 * Keeps the application's settings as named groups of Setting objects, with a flat AllSettings
 * list built from the groups after every load. An instance is filled either from the SQLite
 * settings table (LoadSettingsFromDataBase) or from the bundled MasterSettings.xml asset
 * (LoadMasterSettings). The database copy is cached in AppStorage's SettingsCache through
 * GetSettings, and is rebuilt whenever the RefreshSettings flag is set. UpdateSettings compares
 * the master copy with the database copy, inserts the master settings the database lacks, and
 * reports them to the server. Value lookups fall back from the database copy to the key-value
 * store the code calls the registry, then to the master file, and last to the caller's default.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using Aldator.Common;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Common.DataStorage;

namespace Aldator.Connect.Common
{
    public class Settings
    {
        #region Setting Helper Classes
        /// <summary>
        /// Base for settings that are reached through a typed property rather than by passing a
        /// name string; each subclass only fixes the setting name it reads.
        /// </summary>
        public abstract class TSpecialSetting
        {
            private String m_SettingName = "";
            public String SettingsName {
                get{ return m_SettingName; }
            }
            public TSpecialSetting (String aSettingName)
            {
                m_SettingName = aSettingName;
            }
            public virtual String GetValue () {
                // Reads through the cached database instance from GetSettings, so it follows the
                // same database, registry, master and default fallback chain.
                return Settings.GetSettings("GetValue").GetSettingValue(SettingsName);
            }
            public class Tfinishjobmessage : TSpecialSetting
            {
                public Tfinishjobmessage() : base ("finishjobmessage"){}
            }
        }
        public class TSpecialSettingsCollection
        {
            /// <summary>
            /// Created on first access by the property below, then reused for the life of this
            /// collection.
            /// </summary>
            private TSpecialSetting.Tfinishjobmessage m_finishjobmessage;
            public TSpecialSetting.Tfinishjobmessage finishjobmessage{ 
                get{
                    if (m_finishjobmessage == null) {
                        m_finishjobmessage = new TSpecialSetting.Tfinishjobmessage ();
                    }
                    return m_finishjobmessage;}
            }
        }
        #endregion
        #region Class Private Vars
        private TSpecialSettingsCollection m_SpecialSettings = new TSpecialSettingsCollection();

        /// <summary>
        /// Per-instance lock, created in the constructor; the load and lookup methods hold it so a
        /// lookup does not run while this instance's lists are being filled.
        /// </summary>
        private object m_settingsLock = null;
        /// <summary>
        /// Groups with this name are left out of server updates by UpdateServer.
        /// </summary>
        public const String OSBOLETE_GROUP_NAME = "_OBSOLETE_";
        #endregion
        #region Class Vars
        protected List<SettingsGroup> m_settingsGroups = new List<SettingsGroup>(); 
        protected List<Setting> m_allSettings = new List<Setting>();
        protected DateTime m_lastUpdated;
        #endregion

        #region Database Confirguration
            /// <summary>
            /// SQL statements collected by InsertSettingsIntoDataBase and run as one bulk call.
            /// </summary>
            protected List<String> m_bulkInsert = new List<string>();
            #region Constructors
            public Settings()
            {
                m_settingsLock = new object();
            }
            #endregion
            #region Public Static Methods
            /// <summary>
            /// Order matters: groups must be read first, because AddSettings flattens their
            /// settings into AllSettings, and only then is every flag reset. Exceptions are
            /// reported as alerts and not rethrown, so on failure the instance can be left with
            /// partial lists.
            /// </summary>
            public void LoadSettingsFromDataBase()
            {
                lock (m_settingsLock)
                {
                    try
                    {
                        Log.WriteLog("Loading Settings from Database");
                        this.ExtractGroups();
                        this.AddSettings();
                        this.SetSettingUpdatedToFalse();
                    }
                    catch (Exception e)
                    {
                        AlertHandler.SendAlert((int)ESetupErrors.SettingsLoadFromDataBase, "A problem occurred in LoadSettingsFromDataBase", e, EConnectAlertId.Error);
                    }
                }
            }
            #endregion
            #region Private Methods
            /// <summary>
            /// Clears the Updated flag on every loaded setting, so values straight from the
            /// database start out as unchanged.
            /// </summary>
            private void SetSettingUpdatedToFalse()
            {
                Log.WriteLog("Setting as updated");
                foreach (Setting set in this.AllSettings)
                {
                    set.Updated = false;
                }
            }
        
            /// <summary>
            /// Flattens every setting of every group into AllSettings. Later lookups scan only that
            /// flat list, not the groups.
            /// </summary>
            private void AddSettings()
            {
                Log.WriteLog("Adding groups to settings");
                foreach (SettingsGroup group in this.m_settingsGroups)
                {
                    foreach (Setting setting in group.Settings)
                    {
                        this.AllSettings.Add(setting);
                    }
                }
            }
            private void ExtractGroups()
            {
                // Produces one row per group name, sorted without regard to case. Each row then
                // drives a per-group query in SettingsGroup.OpenFields.
                String str = "select distinct groupname from settings order by groupname COLLATE NOCASE";
                DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, str);
                Log.WriteLog("Extracting groups");
                // m_settingsGroups starts out non-null, but the public SettingsGroups setter can
                // replace it with null, so it is rebuilt here before use.
                if (this.m_settingsGroups == null)
                {
                    Log.WriteLog("m_settingsGroups was null - reinitialising it");
                    this.m_settingsGroups = new List<SettingsGroup>();
                }
                foreach (DataRow dRow in dt.Rows)
                {
                    SettingsGroup g = new SettingsGroup();
                    g.OpenFields(dRow);
                    this.m_settingsGroups.Add(g);
                }
            }
        #endregion
       
        #endregion
        #region XML Configuration
            /// <summary>
            /// Appends every top-level "group" element as a new group, then flattens all groups
            /// held into AllSettings. It expects a fresh instance, as LoadMasterSettings provides;
            /// on an instance that already has groups, their settings would be added to AllSettings
            /// a second time.
            /// </summary>
            public void LoadXML(XmlDocument xDoc)
            {
                lock (m_settingsLock)
                {
                    XmlNodeList nodeList = xDoc.DocumentElement.SelectNodes("group");
                    if (nodeList != null)
                    {
                        foreach (XmlElement eSettingGroup in nodeList)
                        {
                            SettingsGroup g = new SettingsGroup();
                            this.m_settingsGroups.Add(g);
                            g.LoadXML(eSettingGroup);
                        }
                        foreach (SettingsGroup group in this.m_settingsGroups)
                        {
                            foreach (Setting setting in group.Settings)
                            {
                                this.AllSettings.Add(setting);
                            }
                        }
                    }
                }
            }
        #endregion

        #region Public Static Methods
            /// <summary>
            /// Case-insensitive match on the setting name. The first match wins, and null comes
            /// back when no setting has that name. GetNewSettings uses the null result to find
            /// master settings missing from the database.
            /// </summary>
            public Setting GetSetting(String aSettingName)
            {
                lock (m_settingsLock)
                {
                    return this.AllSettings.FirstOrDefault(s => s.SettingName.ToLower() == aSettingName.ToLower());
                }
            }
            /// <summary>
            /// Looks up the value in the cached database instance from GetSettings, not in this
            /// instance's own lists. The fallbacks run in order: database (a duplicate name logs a
            /// warning and the first entry is used), then the registry store (an empty string
            /// counts as missing), then the master settings file, and finally aDefaultValue
            /// together with a warning alert. For example, a name found in none of these returns
            /// the default after three log lines and one alert.
            /// </summary>
            public String GetSettingValue(String aSettingName,String aDefaultValue)
            {
                lock (m_settingsLock)
                {
                    Settings userSettings = GetSettings ("GetSettingValue");
                
                    List<Setting> listSettings = userSettings.AllSettings.Where(s=>s.SettingName.ToLower() == aSettingName.ToLower()).ToList();
                    if(listSettings.Count == 1)
                    {
                        return listSettings[0].SettingValue;
                    }
                    else if (listSettings.Count > 1)
                    {
                        Log.WriteLog("There are [" + listSettings.Count.ToString() + "] entries of the setting [" + aSettingName + "]. Using first item with value of [" + listSettings[0].SettingValue + "]", ELogType.Warning);
                        return listSettings[0].SettingValue;
                    }
                    else
                    {
                        Log.WriteLog("Cannot find setting [" + aSettingName + "] in database (" + userSettings.AllSettings.Count + "). Looking in registry.");
                        String sValue = GetSettingValueFromRegistry(aSettingName);
                    
                        if(sValue != null && sValue != "")
                        {
                            Log.WriteLog("Setting key [" + aSettingName + "] gave value [" + sValue + "] from the registry.");
                            return sValue;
                        }
                        else
                        {
                            Log.WriteLog("Cannot find setting [" + aSettingName + "] in registry. Looking in master settings.");
                            foreach (Setting item in LoadMasterSettings().AllSettings)
                            {
                                if (item.SettingName.ToLower() == aSettingName.ToLower())
                                {
                                    Log.WriteLog("Using master setting value " + item.SettingValue);
                                    return item.SettingValue;
                                }
                            }
                        }
                    }
                    //This is a tough one to find the first time around, so thats why we wiill justsend a warning
                    AlertHandler.SendAlert ((int)ESetupErrors.SettingsNotExists, "Unable to find setting [" + aSettingName + "], used default value: [" + aDefaultValue + "]", EConnectAlertId.Warning);
                    return aDefaultValue;
                }
            }
            #region Load All Settings
            /// <summary>
            /// Copies a few values from the cached settings into global state. SendDelay is read in
            /// seconds with a floor of 60: a SendDelay of 30 gives a one-minute sync interval, and
            /// a missing value gives the default 600 seconds, which is ten minutes.
            /// </summary>
            public static void LoadSettings()
            {
                Settings LoadedSettings = Settings.GetSettings();
                TSetupBase.User.CompanyName = LoadedSettings.GetSettingValue("CompanyName");
                BaseHttpFuncs.ServerSynchronize.Interval = new TimeSpan(0,0,0,(Math.Max(60,LoadedSettings.GetSettingValueInt("SendDelay", 600))));

                // An unparsable or missing LogLevel maps to ELogLevel.Alert. The current level is
                // only replaced when the parsed one compares greater, so this call never lowers
                // it.
                ELogLevel aLogLevel = Log.Str2LogLevel (LoadedSettings.GetSettingValue("LogLevel"), ELogLevel.Alert);
                if(aLogLevel  > Log.LogLevel)
                {
                    Log.LogLevel = aLogLevel;
                }
            }
            #endregion
        #endregion

        #region Public Properties
            public TSpecialSettingsCollection SpecialSettings { get {return m_SpecialSettings;} }
            public List<SettingsGroup> SettingsGroups { get { return m_settingsGroups; } set { m_settingsGroups = value; } }
            public List<Setting> AllSettings { get { return m_allSettings; } set { m_allSettings = value; } }

            public DateTime LastUpdated
            {
                get { return m_lastUpdated; }
                set { m_lastUpdated = value; }
            }
        #endregion

        #region Public Methods

       

            /// <summary>
            /// A missing setting yields "" after the whole fallback chain has run.
            /// </summary>
            public String GetSettingValue(String aSettingName)
            {
                return this.GetSettingValue(aSettingName, "");
            }
            /// <summary>
            /// Returns null when the key is absent or the store throws, and the stored string
            /// (which may be "") when the key exists. The caller treats both null and "" as not
            /// found.
            /// </summary>
            private String GetSettingValueFromRegistry(String aSettingName)
            {
                String sReturn = null;
                try
                {
                    String sKey = Setting.GetSettingRegistryKeyName(aSettingName);
                    if (AppStorage.GetAppStorageInstance().SharedPreferencesManager.DoesKeyExist(sKey))
                    {
                        sReturn = AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetString(sKey, "");
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLog("A problem occurred getting setting [" + aSettingName + "] from the registry.");
                    Log.WriteErrorLog(ex);
                    sReturn = null;
                }

                return sReturn;
            }
            public double GetSettingValueDouble(String aSettingName, double aDefault)
            {
                // The default is used twice: as text, so a missing setting still converts, and as
                // the converter's own fallback.
                return TConverting.ToDouble(this.GetSettingValue(aSettingName, aDefault.ToString()), aDefault);
            }
            public int GetSettingValueInt(String aSettingName, int aDefault)
            {
                return TConverting.ToInt(this.GetSettingValue(aSettingName, aDefault.ToString()), aDefault);
            }
            public long GetSettingValueLong(String aSettingName, long aDefault)
            {
                return TConverting.ToLong(this.GetSettingValue(aSettingName, aDefault.ToString()), aDefault);
            }
            public bool GetSettingValueBoolean(String aSettingName, bool aDefault)
            {
               // The default becomes "y" or "n" before the lookup, so a missing setting returns
               // aDefault. Any found value other than "y" or "Y" reads as false.
               return this.GetSettingValue(aSettingName, (aDefault) ? "y" : "n").ToLower() == "y";
            }
            public DateTime GetSettingValueDateTime(String aSettingName, DateTime aDefault)
            {
                return TConverting.ToDateTime(this.GetSettingValue(aSettingName, aDefault.ToString()), aDefault);
            }
            /// <summary>
            /// Saves each setting of each group, then sets RefreshSettings so that the next
            /// GetSettings call reloads everything from the database.
            /// </summary>
            public void SaveSettings([CallerMemberName]string callerName = "")
            {
                foreach (SettingsGroup group in m_settingsGroups)
                {
                    foreach (Setting setting in group.Settings)
                    {
                        setting.SaveSetting();
                    }
                }
                Log.WriteLog(callerName + " called SaveSettings", ELogType.Debug);
                Settings.RefreshSettings = true;
            }
            /// <summary>
            /// Builds a data/updates document from every group except the obsolete one. Groups with
            /// no settings are skipped because SaveXML returns null for them. When sendNow is true
            /// the message is sent synchronously and the server response is returned. Otherwise it
            /// is handed to the send queue and null is returned; null is also returned when there
            /// is nothing to send.
            /// </summary>
            public ServerResponseData UpdateServer(bool sendNow)
            {
                ServerResponseData responseData = null;
                XmlDocument xDoc = new XmlDocument();
                XmlElement xDocData = xDoc.CreateElement("data");
                XmlElement xUpdates = xDoc.CreateElement("updates");
                foreach (SettingsGroup group in this.SettingsGroups)
                {
                    if (group.GroupName != Settings.OSBOLETE_GROUP_NAME)
                    {
                        XmlElement xGroup = group.SaveXML(xDoc);
                        if (xGroup != null)
                        {
                            xUpdates.AppendChild(xGroup);
                        }
                    }
                }
                xDocData.AppendChild(xUpdates);
                if (xUpdates.ChildNodes.Count > 0)
                {
                    ConnectMessage msg = BaseHttpFuncs.CreateConnectMessage("ADMIN", "SETTINGS", "UPDATES", "", "", "0");
                    msg.CData.XMLData = xDocData;
                    if (sendNow)
                    {
                        try
                        {
                            // MainThread is set only for the length of the synchronous send, and
                            // the finally block clears it even if the send throws.
                            BaseHttpFuncs.MainThread = Thread.CurrentThread;
                            responseData = BaseHttpFuncs.SendConnectDocumentNow(msg);
                        }
                        finally
                        {
                            BaseHttpFuncs.MainThread = null;
                        }
                    }
                    else
                    {
                        BaseHttpFuncs.SendConnectDocument(msg, "Settings update", SendPortMode.Normal);
                    }
                }
                return responseData;
            }
        #endregion

        #region Public static Methods

        /// <summary>
        /// The shared instance lives in AppStorage's SettingsCache rather than in a static field.
        /// The getter treats a missing entry or an object of another type as "no cached settings".
        /// </summary>
        private static Settings m_Settings
        {
            get
            {
                object cached = AppStorage.GetAppStorageInstance().SettingsCache.Settings;
                if (cached == null || !(cached is Settings))
                {
                    return null;
                }
                return (Settings)cached;
            }
            set { AppStorage.GetAppStorageInstance().SettingsCache.Settings = value; }
        }
        public static bool RefreshSettings { get { return AppStorage.GetAppStorageInstance().SettingsCache.RefreshSettings; } set { AppStorage.GetAppStorageInstance().SettingsCache.RefreshSettings = value;  } }
            /// <summary>
            /// Builds and loads a new instance when nothing is cached or RefreshSettings is set,
            /// then clears the flag. In every other case it returns the cached object, so callers
            /// share one instance.
            /// </summary>
            public static Settings GetSettings ([CallerMemberName]string callerName = "")
            {
                if(m_Settings == null || RefreshSettings)
                {
                    Log.WriteLog(callerName + " called GetSettings (refresh)",ELogType.Debug);
                    m_Settings = new Settings ();
                    m_Settings.LoadSettingsFromDataBase ();
                    Settings.RefreshSettings = false;
                }
                return m_Settings;
            }
            private static int SettingInDataBaseCount()
            {
                String str = "SELECT COUNT(*) FROM settings";
                // A null-safe conversion with 0 as its fallback. IsUpdateSettingsMessageRequired
                // compares the result against a threshold.
                int iCount = TConverting.ToInt(DatabaseSQLite.ExecuteScalar(TSetupBase.Database.SystemDatabase.ConnectionString, str, true, ELogLevel.Error).ToString(),0);
                Log.WriteLog("SettingInDataBaseCount returns " + iCount.ToString(), ELogType.Debug);
                return iCount;
            }
            #region UpdatedDT From server
                public static bool UpdateUpdatedDTFromServer { get { return AppStorage.GetAppStorageInstance().SettingsCache.UpdateUpdatedDTFromServer; } set { AppStorage.GetAppStorageInstance().SettingsCache.UpdateUpdatedDTFromServer = value;  } }
            #endregion
            #region Update Settings
            /// <summary>
            /// After both stores are cleared, the database copy is empty. So when an update is
            /// required, every master setting counts as new and is inserted and sent again.
            /// </summary>
            public static void UpdateSettingClearBefore()
            {
                ClearSettingsInDataBase ();
                ClearAllSettingsInRegistry ();
                Processing.Update("Updating settings...", ELogType.Info);
                Settings.UpdateSettings();
            }
            /// <summary>
            /// With the new stock and data transfer enabled, only a version or company change
            /// triggers an update. Otherwise a settings table with fewer than 10 rows also triggers
            /// it; an empty table after UpdateSettingClearBefore is one such case.
            /// </summary>
            private static bool IsUpdateSettingsMessageRequired(bool hasVersionChanged, bool hasCompanyChanged)
            {
                if (TSetupBase.IsNewStockAndDataTransferEnabled())
                {
                    return (hasVersionChanged || hasCompanyChanged);
                }
                else
                {
                    if (	(Settings.SettingInDataBaseCount() < 10 ) || (hasVersionChanged || hasCompanyChanged))
                    {
                        return true;
                    }
                    return false;
                }
            }
            /// <summary>
            /// When an update is required, the master settings that the database lacks are inserted
            /// into the database and sent to the server. The version is recorded, and then registry
            /// values and "(user)" suffixes are reconciled in every case. Alerts for a
            /// ThreadAbortException are suppressed only when BaseHttpFuncs reports that the main
            /// thread was aborted.
            /// </summary>
            public static void UpdateSettings()
            {
                try
                {
                    bool hasVersionChanged = HasVersionChanged();
                    bool hasCompanyChanged = TSharedPrefSetupBase.HasCompanyChanged;

                    if (IsUpdateSettingsMessageRequired(hasVersionChanged, hasCompanyChanged))
                    {
                        Settings setMaster = Settings.LoadMasterSettings();
                        Log.WriteLog("UpdateSettings: there are " + setMaster.AllSettings.Count + " mastersettings", ELogType.Debug);
                        Settings setDB = Settings.GetSettings();
                        Log.WriteLog("UpdateSettings: there are " + setDB.AllSettings.Count + " db settings", ELogType.Debug);

                        Settings newSettings = GetNewSettings(setMaster, setDB);
                        Log.WriteLog("UpdateSettings: there are " + newSettings.AllSettings.Count + " new settings", ELogType.Debug);
                        if (newSettings.AllSettings.Count > 0)
                        {
                            // Cleared before the insert and the send.
                            Settings.UpdateUpdatedDTFromServer = false;
                            newSettings.InsertSettingsIntoDataBase();
                            bool sentSuccessfully = false;
                            int x = 0;
                            // x++ < 5 runs the loop for x from 0 to 4, so at most five synchronous
                            // attempts are made before falling back to the queued send below.
                            while (x++ < 5)
                            {
                                ServerResponseData responseData = newSettings.UpdateServer(true);
                                if (responseData.WasMessageSentSuccessfully())
                                {
                                    sentSuccessfully = true;
                                    break;
                                }
                                else
                                {
                                    Log.WriteLog("Unable to send update settings message due to a " + responseData.GetProblemDescription() + " error");
                                }
                            }
                            //If it still hasn't been sent, send it silently using the send queue
                            if (!sentSuccessfully)
                            {
                                newSettings.UpdateServer(false);
                            }
                        }
                        if (hasVersionChanged)
                        {
                            // Only reached on the update path, so the stored version moves forward
                            // only after the new settings have been inserted and sent or queued.
                            SetCurrentVersion();
                        }
                    }
                    CheckRegistrySettings();
                    CheckForUserSettings();
                }
                catch (Exception e)
                {
                    if (!(e is ThreadAbortException) || !BaseHttpFuncs.WasMainThreadAborted)
                    {
                        AlertHandler.SendAlert((int)ESetupErrors.SettingsName, "Error during settings", e);
                    }
                }
            }
            /// <summary>
            /// For each master setting marked Registry, takes the current value through the cached
            /// database instance and writes it under that setting's registry key whenever
            /// CreateRegistryKey returns false. Any exception ends the loop and is reported as an
            /// alert.
            /// </summary>
            private static void CheckRegistrySettings()
            {
                try
                {
                    List<Setting> lstRegSett = Settings.LoadMasterSettings().GetRegistrySettings();
                    Settings setDB = Settings.GetSettings();

                    String sRegKey;
                    String sNewSettingValue;
                    foreach (Setting item in lstRegSett)
                    {
                        sRegKey = Setting.GetSettingRegistryKeyName(item.SettingName);
                        // Goes through the full fallback chain, so a setting missing from the
                        // database can take its registry or master value, or "".
                        sNewSettingValue = setDB.GetSettingValue(item.SettingName);

                        if (!Setting.CreateRegistryKey(sRegKey, sNewSettingValue))
                        {
                            Log.WriteLog("Updating setting registry key [" + sRegKey + "], with value [" + sNewSettingValue + "]", ELogType.Debug);
                            AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutString(sRegKey, sNewSettingValue);
                        }
                    }
                }
                catch (Exception e)
                {
                    AlertHandler.SendAlert((int)ESetupErrors.SettingsRegistry, "A problem occurred checking the registry settings", e, EConnectAlertId.Error);
                }
            }
            /// <summary>
            /// Filters this instance's flat list. CheckRegistrySettings calls it on the master
            /// instance.
            /// </summary>
            private List<Setting> GetRegistrySettings()
            {
                return this.m_allSettings.Where(s => s.Registry == true).ToList();
            }
            /// <summary>
            /// Removes a trailing " (user)" marker from stored values. Any matching row sets
            /// RefreshSettings, so the cached instance is rebuilt from the cleaned values.
            /// </summary>
            public static void CheckForUserSettings([CallerMemberName]string callerName = "")
            {
                try
                {
                    //Only get the ones that have the correct (user) at the end
                    String str = "SELECT settingname, settingvalue FROM settings WHERE  settingvalue LIKE '% (user)'";
                    DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, str);
                    String sName, sValue;
                    Boolean bFoundUserSettings = false;
                    foreach (DataRow dRow in dt.Rows)
                    {
                        bFoundUserSettings = true;
                        sName = dRow["settingname"].ToString();
                        sValue = dRow["settingvalue"].ToString();
                        // The LIKE pattern guarantees the value ends in " (user)" and is at least
                        // 7 characters long, so Substring cannot go out of range. For example,
                        // "abc (user)" has length 10: Substring(3) is " (user)", and the value is
                        // cut to "abc".
                        if (sValue.Substring(sValue.Length - 7) == " (user)")
                        {//double checking that its the last chars. Should never happen unless you say a setting is "blah (user) blah".
                            sValue = sValue.Substring(0, sValue.Length - 7);
                            str = "UPDATE settings SET settingvalue = '" + DatabaseSQLite.Sanitize(sValue) + "' WHERE settingname = '" + DatabaseSQLite.Sanitize(sName) + "'";
                            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, str);
                        }
                    }
                    if (bFoundUserSettings)
                    {
                        Log.WriteLog(callerName + " called CheckForUserSettings",ELogType.Debug);
                        Settings.RefreshSettings = true;
                    }
                }
                catch (Exception e)
                {
                    AlertHandler.SendAlert((int)ESetupErrors.SettingsUserSettings, "A problem occurred running CheckForUserSettings", e, EConnectAlertId.Error);
                }
            }
            /// <summary>
            /// Returns a new instance holding the master settings whose names are not in setDB,
            /// keeping their master group names. A group is created only when it receives at least
            /// one setting. The same Setting objects are added, not copies of them.
            /// </summary>
            private static Settings GetNewSettings(Settings setMaster, Settings setDB)
            {
                Settings setNew = new Settings();
                SettingsGroup sGroup = null;
                foreach (SettingsGroup masterGroup in setMaster.SettingsGroups)
                {
                    sGroup = null;
                    foreach (Setting masterSetting in masterGroup.Settings)
                    {
                        if (setDB.GetSetting(masterSetting.SettingName) == null)
                        {
                            if (sGroup == null)
                            {
                                sGroup = new SettingsGroup();
                                sGroup.GroupName = masterGroup.GroupName;
                                setNew.SettingsGroups.Add(sGroup);
                            }
                            sGroup.Settings.Add(masterSetting);
                            setNew.AllSettings.Add(masterSetting);

                        }
                    }
                }
                return setNew;
            }
            /// <summary>
            /// Any mismatch between the four-part product version and the stored one counts as a
            /// change, including when nothing has been stored yet.
            /// </summary>
            private static bool HasVersionChanged()
            {
                String sVerVersion = TSetupBase.GeneralInfo.ProductVersion.ToString(4);

                String sVerSettings = TSharedPrefSetupBase.Local.SettingsLastVersionNo;

                Log.WriteLog("Checking whether version no has changed. current version: [" + sVerVersion + "], old version: [" + sVerSettings + "]", ELogType.Debug);
    
                if(sVerVersion == sVerSettings)
                {
                    return false;
                }
                return true;
            }
            private static void SetCurrentVersion()
            {
                TSharedPrefSetupBase.Local.SettingsLastVersionNo = TSetupBase.GeneralInfo.ProductVersion.ToString(4);
            }
          
            /// <summary>
            /// Returns the contents of MasterSettings.xml placed under a new "data" element. The
            /// first child is removed on the assumption that it is the XML declaration at the top
            /// of the file.
            /// </summary>
            public static XmlNode GetMasterSettingsForSystemDB()
            {
                XmlDocument xDoc = new XmlDocument();
                XmlNode xDocData = xDoc.CreateElement ("data");
                Stream masterSettingStream;
                String sXML;
                using (masterSettingStream = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext.Assets.Open ("MasterSettings.xml")) {
                    using (StreamReader rdr = new StreamReader(masterSettingStream)){
                        sXML = rdr.ReadToEnd ();
                        rdr.Close ();
                    }
                    masterSettingStream.Close ();
                }
                xDocData.InnerXml = sXML;
                xDocData.RemoveChild(xDocData.FirstChild);//gets rid of the xml declaration
                return xDocData;
            }
            public static XmlDocument GetMasterSettingsXML ()
            {
                XmlDocument retVal = new XmlDocument();
                using (Stream masterSettingStream = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext.Assets.Open ("MasterSettings.xml")) {
                    retVal.Load (masterSettingStream);
                }
               return retVal;
            }
            /// <summary>
            /// Reads the bundled asset rather than the path it logs. On failure it sends an alert
            /// and returns null, so callers receive null instead of an exception.
            /// </summary>
            public static Settings LoadMasterSettings()
            {
                try
                {
                    Log.WriteLog("Looking for master settings file: [" + TSetupBase.Files.FileMasterSettings + "]");
           
                    Settings s = new Settings();
                    XmlDocument xDoc = GetMasterSettingsXML();
                    s.LoadXML(xDoc);
                    return s;
                }
                catch (Exception e)
                {
                    AlertHandler.SendAlert((int)ESetupErrors.SettingsMasterSettings, "Unable to load MasterSettngs.xml file", e);
                    return null;
                }
            }
            /// <summary>
            /// Empties the whole settings table and sets RefreshSettings so that the cache does not
            /// keep serving the deleted values.
            /// </summary>
            public static void ClearSettingsInDataBase([CallerMemberName]string callerName = "")
            {
                String sSql = string.Format("delete from settings");
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sSql, true, ELogLevel.Error);
                Log.WriteLog(callerName + " called ClearSettingsInDataBase",ELogType.Debug);
                Settings.RefreshSettings = true;
            }
            public static void ClearAllSettingsInRegistry()
            {
                // Removes every key containing "setting." anywhere in its name, not only those
                // with it as a prefix.
                List<String> regKeys = AppStorage.GetAppStorageInstance ().SharedPreferencesManager.GetKeyNamesWhere (l => l.Contains ("setting."));
                foreach (String key in regKeys) {
                    AppStorage.GetAppStorageInstance ().SharedPreferencesManager.RemoveKey (key);
                }
            }
            #endregion
        #endregion
        #region Public Methods
        /// <summary>
        /// Before each setting's insert SQL is built, its value is first synced from the registry,
        /// so stored registry values take part in the insert. All statements are then run in a
        /// single bulk call.
        /// </summary>
        public void InsertSettingsIntoDataBase()
        {
            foreach (SettingsGroup group in m_settingsGroups)
            {
                foreach (Setting setting in group.Settings)
                {
                    setting.SyncWithRegistry(SettingRegistrySyncDirection.RegistryToSetting);
                    this.m_bulkInsert.Add(setting.Insert2DatabaseSQL());
                }
            }
            DatabaseSQLite.ExecuteBulk(TSetupBase.Database.SystemDatabase.ConnectionString, this.m_bulkInsert, true, ELogLevel.Error);
        }
        #endregion
    }
}
