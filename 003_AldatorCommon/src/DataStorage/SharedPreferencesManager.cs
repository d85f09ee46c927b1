/*
 * Wraps one private Android shared-preferences file, named by SHARED_PREFERENCES_NAME, behind
 * typed get and put calls used by the settings classes. Each write opens an editor, changes one
 * key (or a batch of keys for removals) and commits synchronously before returning, so a following
 * read sees the value. Reads pass a caller default that is returned when the key is absent.
 * Date-times are kept as formatted strings and parsed back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Aldator.Common.DataStorage
{
    public class SharedPreferencesManager
    {
        /// <summary>
        /// Changing this name points every instance at a different file, so previously stored
        /// settings would no longer be found.
        /// </summary>
        public const string SHARED_PREFERENCES_NAME = "CMFORANDROID_PREFERENCES";

        private ISharedPreferences m_sharedPreferences;

        public SharedPreferencesManager(Context context)
        {
            m_sharedPreferences = context.GetSharedPreferences(SHARED_PREFERENCES_NAME, FileCreationMode.Private);
        }

        public List<string> GetAllKeyNames()
        {
            return m_sharedPreferences.All.Keys.ToList();
        }

        /// <summary>
        /// The predicate runs over the key names only; for example, k =&gt;
        /// k.StartsWith("setting.") returns the settings keys.
        /// </summary>
        public List<string> GetKeyNamesWhere(Func<string, bool> lambda)
        {
            return m_sharedPreferences.All.Keys.Where(lambda).ToList();
        }

        public bool DoesKeyExist(string key)
        {
            return m_sharedPreferences.Contains(key);
        }

        public void RemoveKeysContaining(string partialKeyName)
        {
            List<string> keysToRemove = m_sharedPreferences.All.Keys.ToList();

            // Matching is a case-sensitive substring test, so "sync" removes both "sync.last" and
            // "lastsync" but not "SYNC.last".
            keysToRemove = keysToRemove.Where(k => k.Contains(partialKeyName)).ToList();

            if (keysToRemove.Count > 0)
            {
                // All matching keys go into one editor and one Commit, so they are removed
                // together.
                using (var editor = m_sharedPreferences.Edit())
                {
                    foreach (var k in keysToRemove)
                    {
                        editor.Remove(k);
                    }

                    editor.Commit();
                }
            }
        }

        public void RemoveKey(string keyName)
        {
            using (var editor = m_sharedPreferences.Edit())
            {
                editor.Remove(keyName);
                editor.Commit();
            }
        }

        public void PutString(string key, String val)
        {
            var editor = m_sharedPreferences.Edit();

            editor.PutString(key, val);
            editor.Commit();
        }

        public String GetString(string key, String aDefault)
        {
            return m_sharedPreferences.GetString(key, aDefault);
        }

        public void PutFloat(string key, float val)
        {
            ISharedPreferencesEditor editor = m_sharedPreferences.Edit();

            editor.PutFloat(key, val);
            editor.Commit();
        }

        public float GetFloat(string key, float aDefault)
        {
            return m_sharedPreferences.GetFloat(key, aDefault);
        }

        public void PutInt(string key, int val)
        {
            ISharedPreferencesEditor editor = m_sharedPreferences.Edit();

            editor.PutInt(key, val);
            editor.Commit();
        }

        public int GetInt(string key, int aDefault)
        {
            return m_sharedPreferences.GetInt(key, aDefault);
        }

        public void PutLong(string key, long val)
        {
            ISharedPreferencesEditor editor = m_sharedPreferences.Edit();

            editor.PutLong(key, val);
            editor.Commit();
        }

        public long GetLong(string key, long aDefault)
        {
            return m_sharedPreferences.GetLong(key, aDefault);
        }

        public void PutBool(string key, bool val)
        {
            ISharedPreferencesEditor editor = m_sharedPreferences.Edit();

            editor.PutBoolean(key, val);
            editor.Commit();
        }

        public bool GetBool(string key, bool aDefault)
        {
            return m_sharedPreferences.GetBoolean(key, aDefault);
        }

        public void PutDateTime(string key, DateTime val)
        {
            ISharedPreferencesEditor editor = m_sharedPreferences.Edit();

            // Stored as text in a fixed 24-hour form with second precision; fractions of a second
            // are dropped and no time zone is kept.
            editor.PutString(key, val.ToString("yyyy-MM-dd HH:mm:ss"));
            editor.Commit();
        }

        public DateTime GetDateTime(string key, DateTime aDefault)
        {
            DateTime retDT = aDefault;

            try
            {
                // An absent key passes an empty string to ToDateTime. Whenever that conversion
                // throws, the error is logged and aDefault is returned instead.
                retDT = m_sharedPreferences.GetString(key, "").ToDateTime();
            }
            catch (Exception)
            {
                Log.WriteLog("Could not obtain / convert datetime value from registry with key [" + key + "]. Returning default", ELogType.ERROR);
                //swallow as we'll return the default supplied
            }

            return retDT;
        }

        public void Clear()
        {
            ISharedPreferencesEditor editor = m_sharedPreferences.Edit();

            // Removes every key in this preferences file, not only the keys written through this
            // class.
            editor.Clear();
            editor.Commit();
        }
    }
}
