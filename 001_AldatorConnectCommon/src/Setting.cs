/*
 * Holds one named configuration value with its group, type and Y/N flags. It moves that value
 * between an XML element, a database row, the settings table and the app's shared preferences
 * store. Assigning a different SettingValue raises the Updated flag. SaveSetting acts only when
 * that flag is set: it first mirrors the value into shared preferences, then inserts or updates
 * the table row and raises Settings.RefreshSettings. LoadXML and OpenFields fill the object
 * through the same property setters, so loading can mark a fresh object as Updated.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Data;
using System.Text;

using Aldator.Common;
using Aldator.Common.DataStorage;


namespace Aldator.Connect.Common
{
	public class Setting 
	{
		protected string 			m_GroupName = "";
		protected string 			m_SettingName = "";
		protected string 			m_SettingValue = "";
		protected ESettingType 		m_SettingType = ESettingType.NotSet;
		protected bool 				m_Locked = false;
		protected bool 				m_Internal = false;
		private bool				m_Obsolete = false;
		/// <summary>
		/// Dirty flag, raised by the SettingValue setter only when the value really changes and
		/// checked by SaveSetting; in this class only the Updated setter can lower it.
		/// </summary>
		protected bool				m_updated = false;

		/// <summary>
		/// Private with a read-only property, so in this class it changes only in LoadXML,
		/// OpenFields and ResetUpdatedDT.
		/// </summary>
		private DateTime			m_UpdatedDT;
		
		public const string			REGISTRY_PREFIX = "setting.";
		protected bool				m_Registry = false;
		


        public string GroupName
		{
			get { return m_GroupName; }
			set { m_GroupName = value; }
		}

        public string SettingName
		{
			get { return m_SettingName; }
			set { m_SettingName = value; }
		}

		public string SettingValue
		{
			get { return m_SettingValue; }
			set 
			{ 
				// String inequality is ordinal, so assigning an identical value leaves Updated as
				// it was.
				if (m_SettingValue != value)
				{
					m_SettingValue = value;
					m_updated = true;
				}
			}
        }

		public ESettingType SettingType
		{
			get { return m_SettingType; }
			set { m_SettingType = value; }
		}

		public bool Locked
		{
			get { return m_Locked; }
			set { m_Locked = value; }
		}

		public bool Internal
		{
			get { return m_Internal; }
			set { m_Internal = value; }
		}

		public bool Obsolete
		{
			get { return m_Obsolete; }
			set { m_Obsolete = value; }
		}

		public bool Updated
		{
			get { return m_updated; }
			set { m_updated = value; }
		}

		public DateTime UpdatedDT
		{
			get { return m_UpdatedDT; }
		}

		public bool Registry
		{
			get { return m_Registry; }
			set { m_Registry = value; }
		}

		public void ResetUpdatedDT()
		{
			m_UpdatedDT = new DateTime();
		}

		public ESettingType GetESettingType(string aValue)
		{
			// NotSet is the fallback passed to the converter for text that does not match an
			// ESettingType name.
			return (ESettingType)TConverting.EnumParse(aValue, ESettingType.NotSet, 3346);
		}

        public static string GetSettingRegistryKeyName(string aSettingName)
        {
            // Example: "MaxUsers" becomes "setting.maxusers", so names that differ only in case
            // share one key.
            return REGISTRY_PREFIX + aSettingName.ToLower();
        }

        public void SyncWithRegistry(SettingRegistrySyncDirection direction)
		{
            string settingRegKeyName = GetSettingRegistryKeyName(this.SettingName);

            // Nothing is read or written unless the setting is flagged Registry or its key already
            // exists.
            if ( (Registry == true) || (AppStorage.GetAppStorageInstance().SharedPreferencesManager.DoesKeyExist(settingRegKeyName)) )
			{
                // A missing key is created from the current value and the method returns, so the
                // first sync seeds the store whatever the direction.
                if ( CreateRegistryKey(settingRegKeyName, SettingValue) == true )
                {
                    return;
                }


                switch (direction)
                {
					// The assignment goes through the setter, so a differing stored string marks
					// the setting Updated for a later SaveSetting.
					case SettingRegistrySyncDirection.RegistryToSetting :
                        SettingValue = AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetString(settingRegKeyName, "");
						break;

					// Every direction other than RegistryToSetting pushes the current value into
					// the store.
					default :
                        AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutString(settingRegKeyName, SettingValue);
						break;
				}

			}
		}

        /// <summary>
        /// Returns true only when it wrote a new key; an existing key is never overwritten here.
        /// </summary>
        public static bool CreateRegistryKey(string keyName, string settingValue)
        {
            if (AppStorage.GetAppStorageInstance().SharedPreferencesManager.DoesKeyExist(keyName) == false)
            {
                Log.WriteLog("Creating setting registry key [" + keyName + "], with value [" + settingValue + "]", ELogType.Info);
                AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutString(keyName, settingValue);
                return true;
            }
            return false;
        }

		public XmlElement SaveXML(XmlDocument doc)
		{
			// The setting name becomes the element name, so it must be a legal XML name or
			// CreateElement throws.
			XmlElement			eSetting = doc.CreateElement(this.SettingName);

            eSetting.InnerText = this.SettingValue; 
			XMLFuncs.WriteAttribute(doc, eSetting, "registry", this.Registry ? "Y" : "N");
			XMLFuncs.WriteAttribute(doc, eSetting, "internal", this.Internal ? "Y" : "N");
			XMLFuncs.WriteAttribute(doc, eSetting, "type", this.SettingType.ToString().ToLower());
			XMLFuncs.WriteAttribute(doc, eSetting, "locked", this.Locked ? "Y" : "N");
			XMLFuncs.WriteAttribute(doc, eSetting, "obsolete", this.Obsolete ? "Y" : "N");
			// Plain DateTime.ToString, so the text follows the current culture rather than a fixed
			// pattern.
			XMLFuncs.WriteAttribute(doc, eSetting, "updateddt", this.UpdatedDT.ToString());

			return eSetting;
		}

		public void LoadXML(XmlNode eSetting, string aGroupName)
		{
			this.GroupName = aGroupName;

			// Attributes are handled before the value and name, so Registry is known when the key
			// is created below.
			foreach(XmlAttribute nAttribute in eSetting.Attributes)
			{				
				// Names are lower-cased before matching, so "Locked" and "locked" are treated
				// alike.
				switch (nAttribute.Name.ToLower())
				{
					case "registry" :
						Registry = TConverting.ToBoolean(nAttribute.InnerText, false);
						break;

					case "type" :
						SettingType = GetESettingType(nAttribute.InnerText);
						break;

					case "locked" :
						Locked = TConverting.ToBoolean(nAttribute.InnerText, false);
						break;

					case "internal" :
						Internal = TConverting.ToBoolean(nAttribute.InnerText, false);
						break;

					case "obsolete" :
						Obsolete = TConverting.ToBoolean(nAttribute.InnerText, false);
                        break;

                    case "updateddt" :
						m_UpdatedDT = TConverting.ToDateTime(nAttribute.InnerText, new DateTime());
						break;

					default:
						string errMsg = "Unknown XML tag in Setting node: [" + nAttribute.Name + "]";
                        Log.WriteLog(errMsg, ELogType.Warning);

                        // An unknown attribute is otherwise ignored after the warning; only beta
                        // builds also raise an alert.
                        if (TSetupBase.GeneralInfo.IsBetaVersion)
                        {
                            AlertHandler.SendAlert(3639, errMsg);
                        }
						break;
				}
			}


            // Example: <MaxUsers>5</MaxUsers> gives name "MaxUsers" and value "5"; on a fresh
            // object this marks the setting Updated.
            SettingValue = eSetting.InnerText;
			SettingName = eSetting.Name;

			if (Registry == true)
			{
                // Only a missing key is created; an existing stored value is neither read nor
                // replaced.
                CreateRegistryKey(GetSettingRegistryKeyName(SettingName), SettingValue);
			}

		}


		public void OpenFields(DataRow dRow)
		{
			GroupName = DatabaseSQLite.GetFieldValue(dRow, "groupname", "");
			SettingName = DatabaseSQLite.GetFieldValue(dRow, "settingname", "");
			// Goes through the setter, so a value differing from the current one raises Updated.
			SettingValue = DatabaseSQLite.GetFieldValue(dRow, "settingvalue", "");
			SettingType = GetESettingType(DatabaseSQLite.GetFieldValue(dRow, "settingtype", ""));		
			Locked = TConverting.ToBoolean(DatabaseSQLite.GetFieldValue(dRow, "locked", "N"), false);
			Internal = TConverting.ToBoolean(DatabaseSQLite.GetFieldValue(dRow, "internal", "N"), false);		
			Obsolete = TConverting.ToBoolean(DatabaseSQLite.GetFieldValue(dRow, "obsolete", "N"), false);		

			m_UpdatedDT = TConverting.ToDateTime(DatabaseSQLite.GetFieldValue(dRow, "updateddt", (new DateTime()).ToString())); 
		}

		public void SaveSetting()
		{
			// Nothing in this method lowers Updated, so the flag stays raised after a save.
			if (Updated == false)
				return;

			// The shared preferences store is written before any database work.
			this.SyncWithRegistry(SettingRegistrySyncDirection.SettingToRegistry);
 
 			// Existence is decided by setting name alone; the group plays no part in the lookup.
 			string QrySQL = String.Format("select count(*) from settings where settingname = '{0}'", DatabaseSQLite.Sanitize(SettingName));

			if (DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, QrySQL,
				   false, ELogLevel.Low) == 0)
				InsertSetting();
    		else
			{
                // An existing row gets only its value and timestamp changed; the group, type and
                // flags already stored stay as they are.
                QrySQL = string.Format(
                    "update settings set settingvalue = '{0}', updateddt = '{1}' where settingname = '{2}'", 
                    DatabaseSQLite.Sanitize(SettingValue),
                    UpdatedDT.ToString("yyyy-MM-dd HH:mm:ss"), 
                    DatabaseSQLite.Sanitize(SettingName));

				DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, QrySQL, true, ELogLevel.Low);
			     
	    		// The insert branch raises this flag inside InsertSetting, so both branches end
	    		// with it set.
	    		Settings.RefreshSettings = true;
			}
		}

		public void InsertSetting( [System.Runtime.CompilerServices.CallerMemberNameAttribute] String callerName = "" )
		{
			string QrySQL = this.Insert2DatabaseSQL();
			DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, QrySQL, true, ELogLevel.Low);

            // CallerMemberName fills callerName with the calling member's name, for example
            // "SaveSetting".
            Log.WriteLog(callerName + " called InsertSetting", ELogType.Info);

			Settings.RefreshSettings = true;
		}



		public string Insert2DatabaseSQL()
		{ 
			// The type is written by its enum name, and the timestamp uses the same fixed pattern
			// as the update in SaveSetting.
			return String.Format(
				"insert into settings (groupname, settingname, settingvalue, settingtype, internal, locked, updateddt, obsolete) values " +
				"('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}')",
				DatabaseSQLite.Sanitize(this.GroupName),
				DatabaseSQLite.Sanitize(this.SettingName),
				DatabaseSQLite.Sanitize(this.SettingValue),
				this.SettingType,
				this.Internal ? "Y" : "N",
                this.Locked ? "Y" : "N",
                UpdatedDT.ToString("yyyy-MM-dd HH:mm:ss"),
                this.Obsolete ? "Y" : "N");
		}
	
		public override string ToString()
		{
			return "Group - "+ this.GroupName +", Setting Name - "+this.SettingName +", Setting Value - "+this.SettingValue;
		}


	}
}
