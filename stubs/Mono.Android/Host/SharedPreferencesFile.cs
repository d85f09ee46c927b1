// Stand-in for Android: shared preferences kept as Android keeps them, one XML map per name in
// <data folder>/shared_prefs/<name>.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Android.Content;

namespace Android.Host
{
    internal sealed class SharedPreferencesFile : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferencesFile> s_open = new Dictionary<string, SharedPreferencesFile>();
        private readonly string m_path;
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        private SharedPreferencesFile(string path)
        {
            m_path = path;
            if (File.Exists(path))
            {
                Read();
            }
        }

        internal static ISharedPreferences Open(string name)
        {
            lock (s_open)
            {
                SharedPreferencesFile prefs;
                if (!s_open.TryGetValue(name, out prefs))
                {
                    prefs = new SharedPreferencesFile(Phone.DataFolder + "/shared_prefs/" + name + ".xml");
                    s_open[name] = prefs;
                }
                return prefs;
            }
        }

        public IDictionary<string, object> All
        {
            get
            {
                lock (m_values)
                {
                    return new Dictionary<string, object>(m_values);
                }
            }
        }

        public bool Contains(string key)
        {
            lock (m_values)
            {
                return m_values.ContainsKey(key);
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        public bool GetBoolean(string key, bool defValue)
        {
            return Get(key, defValue);
        }

        public float GetFloat(string key, float defValue)
        {
            return Get(key, defValue);
        }

        public int GetInt(string key, int defValue)
        {
            return Get(key, defValue);
        }

        public long GetLong(string key, long defValue)
        {
            return Get(key, defValue);
        }

        public string GetString(string key, string defValue)
        {
            return Get(key, defValue);
        }

        /// <summary>A value stored under another type throws, as Android's ClassCastException.</summary>
        private T Get<T>(string key, T defValue)
        {
            lock (m_values)
            {
                object value;
                if (!m_values.TryGetValue(key, out value) || value == null)
                {
                    return defValue;
                }
                if (!(value is T))
                {
                    throw new Java.Lang.ClassCastException(value.GetType().Name + " cannot be cast to " + typeof(T).Name);
                }
                return (T)value;
            }
        }

        private void Read()
        {
            var doc = new XmlDocument();
            doc.Load(m_path);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                var element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }
                string name = element.GetAttribute("name");
                string value = element.GetAttribute("value");
                // Only string, int, long, float and boolean elements are read. Android also reads
                // set elements for string sets and null elements, which are skipped here, so such
                // entries vanish from the file on the next Commit.
                switch (element.Name)
                {
                    case "string":
                        m_values[name] = element.InnerText;
                        break;
                    case "int":
                        m_values[name] = int.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "long":
                        m_values[name] = long.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "float":
                        m_values[name] = float.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "boolean":
                        m_values[name] = value == "true";
                        break;
                }
            }
        }

        private void Write()
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", "yes"));
            XmlElement map = doc.CreateElement("map");
            doc.AppendChild(map);
            foreach (var pair in m_values)
            {
                XmlElement element;
                if (pair.Value is string)
                {
                    element = doc.CreateElement("string");
                    element.InnerText = (string)pair.Value;
                }
                else
                {
                    string type = pair.Value is int ? "int" : pair.Value is long ? "long" : pair.Value is float ? "float" : "boolean";
                    element = doc.CreateElement(type);
                    element.SetAttribute("value", pair.Value is bool ? ((bool)pair.Value ? "true" : "false")
                        : Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
                }
                element.SetAttribute("name", pair.Key);
                map.AppendChild(element);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_path));
            doc.Save(m_path);
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferencesFile m_prefs;
            private readonly Dictionary<string, object> m_changes = new Dictionary<string, object>();
            private readonly List<string> m_removed = new List<string>();
            private bool m_clear;

            public Editor(SharedPreferencesFile prefs)
            {
                m_prefs = prefs;
            }

            public ISharedPreferencesEditor Clear()
            {
                m_clear = true;
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                m_removed.Add(key);
                m_changes.Remove(key);
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                return Put(key, value);
            }

            public ISharedPreferencesEditor PutFloat(string key, float value)
            {
                return Put(key, value);
            }

            public ISharedPreferencesEditor PutInt(string key, int value)
            {
                return Put(key, value);
            }

            public ISharedPreferencesEditor PutLong(string key, long value)
            {
                return Put(key, value);
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                return Put(key, value);
            }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                m_changes[key] = value;
                m_removed.Remove(key);
                return this;
            }

            /// <summary>Clear first, then removals and puts, as Android applies them; then the file is written.</summary>
            public bool Commit()
            {
                lock (m_prefs.m_values)
                {
                    if (m_clear)
                    {
                        m_prefs.m_values.Clear();
                    }
                    foreach (string key in m_removed)
                    {
                        m_prefs.m_values.Remove(key);
                    }
                    foreach (var pair in m_changes)
                    {
                        if (pair.Value == null)
                        {
                            m_prefs.m_values.Remove(pair.Key);
                        }
                        else
                        {
                            m_prefs.m_values[pair.Key] = pair.Value;
                        }
                    }
                    m_prefs.Write();
                }
                m_clear = false;
                m_removed.Clear();
                m_changes.Clear();
                // This always returns true, and an IO error from Write is thrown to the caller
                // instead. Android's commit catches write failures and returns false.
                return true;
            }
        }
    }
}
