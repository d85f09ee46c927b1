// Stand-in for Android: Android.OS.Bundle, a map of named values (extras, saved state).
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> m_values;

        public Bundle()
        {
            m_values = new Dictionary<string, object>();
        }

        internal Bundle(Bundle other)
        {
            m_values = new Dictionary<string, object>(other.m_values);
        }

        internal IDictionary<string, object> Values
        {
            get { return m_values; }
        }

        public void PutString(string key, string value)
        {
            // A null key throws here because Dictionary rejects it, whereas Android's Bundle
            // stores it.
            m_values[key] = value;
        }

        public void PutBoolean(string key, bool value)
        {
            m_values[key] = value;
        }

        public void PutInt(string key, int value)
        {
            m_values[key] = value;
        }

        public void PutFloat(string key, float value)
        {
            m_values[key] = value;
        }

        public string GetString(string key)
        {
            return Get<string>(key, null);
        }

        public int GetInt(string key)
        {
            return Get(key, 0);
        }

        public bool GetBoolean(string key)
        {
            return Get(key, false);
        }

        public string GetString(string key, string defaultValue)
        {
            return Get(key, defaultValue);
        }

        public int GetInt(string key, int defaultValue)
        {
            return Get(key, defaultValue);
        }

        public bool GetBoolean(string key, bool defaultValue)
        {
            return Get(key, defaultValue);
        }

        /// <summary>The value under the key when it is of the asked type, else the default (as Android).</summary>
        internal T Get<T>(string key, T defaultValue)
        {
            object value;
            if (key != null && m_values.TryGetValue(key, out value) && value is T)
            {
                return (T)value;
            }
            return defaultValue;
        }

        public override string ToString()
        {
            // Pairs print as "[key, value]" here, unlike Android's "Bundle[{key=value}]" form.
            return "Bundle[" + string.Join(", ", m_values) + "]";
        }
    }
}
