using System;
using System.Collections.Generic;

namespace Aldator.ConnectMobile4.Support
{
    /// <summary>
    /// Hands objects from one activity to the next: an intent can only carry simple extras, so
    /// the object is kept here and only the key it is stored under travels in the bundle.
    /// </summary>
    public static class ObjectStorer
    {
        private static readonly Dictionary<string, object> m_data = new Dictionary<string, object>();
        private static readonly object m_lock = new object();

        /// <summary>
        /// Stores the object and returns the new key (a GUID string) to fetch it by.
        /// </summary>
        public static string AddData(object data)
        {
            string guid = Guid.NewGuid().ToString();
            lock (m_lock)
            {
                m_data[guid] = data;
            }
            return guid;
        }

        /// <summary>
        /// Returns the object stored under the key, or null when the key is unknown or empty.
        /// </summary>
        public static object GetData(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return null;
            }

            lock (m_lock)
            {
                object data;
                return m_data.TryGetValue(guid, out data) ? data : null;
            }
        }

        /// <summary>
        /// Returns the object stored under the key as T, or default(T) when the key is unknown or
        /// holds another type.
        /// </summary>
        public static T GetData<T>(string guid)
        {
            object data = GetData(guid);
            return (data is T) ? (T)data : default(T);
        }

        public static void RemoveData(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return;
            }

            lock (m_lock)
            {
                m_data.Remove(guid);
            }
        }

        public static bool IsDataPresent(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return false;
            }

            lock (m_lock)
            {
                return m_data.ContainsKey(guid);
            }
        }
    }
}
