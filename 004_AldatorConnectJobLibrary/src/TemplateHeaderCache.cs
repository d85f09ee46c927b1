/*
 * Caches header text sizes per template and orientation in a static dictionary that mirrors
 * "headersize_" entries kept through SysDirManager. The dictionary stays null until the first
 * SaveValue or GetSavedValue call loads every stored entry with that prefix. After that, reads are
 * served from memory and writes update both memory and the store. Every public method takes the
 * same lock, so loading and clearing cannot interleave with reads or writes. ClearAll resets the
 * dictionary to null, so the next access reloads it from whatever entries remain stored.
 */
using System;
using System.Collections.Generic;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary
{
    public static class TemplateHeaderCache
    {
        private static object m_threadLock = new object();
        private static Dictionary<string, float> m_headerSizeDictionary = null;

        /// <summary>
        /// Lower-cases the template name so keys ignore case; for example ("Invoice", true) gives
        /// "headersize_invoice_p" and ("Invoice", false) gives "headersize_invoice_l". A null name
        /// throws here.
        /// </summary>
        private static string GetKey(string templateName, bool isPortrait)
        {
            return "headersize_" + templateName.ToLower() + (isPortrait ? "_p" : "_l");
        }

        public static void SaveValue(string templateName, bool isLandscape, float textSize)
        {
            // Monitor.Enter with a ref flag sets locked only once the lock is held, so the finally
            // block releases it only if it was actually taken.
            bool locked = false;
            try
            {
                System.Threading.Monitor.Enter(m_threadLock, ref locked);
                if (m_headerSizeDictionary == null)
                    LoadDictionary();

                string key = GetKey(templateName, isLandscape);
                if (m_headerSizeDictionary.ContainsKey(key))
                    m_headerSizeDictionary[key] = textSize;
                else
                    m_headerSizeDictionary.Add(key, textSize);
                // The value is written to the store on every call, even when it equals the cached
                // one, so memory and store stay in step.
                SysDirManager.SaveSysdirValue(key, textSize.ToString());
            }
            finally
            {
                if (locked)
                    System.Threading.Monitor.Exit(m_threadLock);
            }
        }

        /// <summary>
        /// Returns -1.0f when no size is stored for this template and orientation, and callers test
        /// for that value.
        /// </summary>
        public static float GetSavedValue(string templateName, bool isPortrait)
        {
            bool locked = false;
            try
            {
                System.Threading.Monitor.Enter(m_threadLock, ref locked);
                if (m_headerSizeDictionary == null)
                    LoadDictionary();

                string key = GetKey(templateName, isPortrait);
                if (m_headerSizeDictionary.ContainsKey(key))
                    return m_headerSizeDictionary[key];
                return -1.0f;
            }
            finally
            {
                if (locked)
                    System.Threading.Monitor.Exit(m_threadLock);
            }
        }

        public static bool AreSavedValuesPresent(string template, bool isPortrait)
        {
            // A stored size of exactly -1.0f cannot be told apart from a missing entry and reads
            // as not present.
            return GetSavedValue(template, isPortrait) != -1.0f;
        }

        /// <summary>
        /// Runs only under the lock, from the first SaveValue or GetSavedValue call. Add would
        /// throw if the prefix query returned the same key twice.
        /// </summary>
        private static void LoadDictionary()
        {
            m_headerSizeDictionary = new Dictionary<string, float>();
            List<SysDirItem> items = SysDirManager.GetSysDirItemsFromPrefix("headersize_");
            foreach (SysDirItem item in items)
            {
                m_headerSizeDictionary.Add(item.Key, Aldator.Common.TConverting.ToFloat(item.Value));
            }
        }

        /// <summary>
        /// Removes both the portrait and the landscape entry. The null checks allow clearing before
        /// the cache has loaded, and the stored entries are deleted either way.
        /// </summary>
        public static void ClearValuesForTemplate(string templateName)
        {
            bool locked = false;
            try
            {
                System.Threading.Monitor.Enter(m_threadLock, ref locked);
                string key = GetKey(templateName, true);
                if ((m_headerSizeDictionary != null) && m_headerSizeDictionary.ContainsKey(key))
                {
                    m_headerSizeDictionary.Remove(key);
                }
                SysDirManager.DeleteSysDirName(key);
                key = GetKey(templateName, false);
                if ((m_headerSizeDictionary != null) && m_headerSizeDictionary.ContainsKey(key))
                {
                    m_headerSizeDictionary.Remove(key);
                }
                SysDirManager.DeleteSysDirName(key);
                
            }
            finally
            {
                if (locked)
                    System.Threading.Monitor.Exit(m_threadLock);
            }
        }

        internal static void ClearAll()
        {
            bool locked = false;
            try
            {
                System.Threading.Monitor.Enter(m_threadLock, ref locked);
                // Dropping the dictionary rather than emptying it makes the next access reload it
                // from the store.
                m_headerSizeDictionary = null;
                SysDirManager.DeleteSysDirKeyPrefix("headersize_");
            }
            finally
            {
                if (locked)
                    System.Threading.Monitor.Exit(m_threadLock);
            }
        }
    }
}
