// Stand-in for Android: the app's compiled resources. The app's generated Resource class (nested
// Layout, Id, Menu, Drawable, ... classes of int constants) names each id; the files are the
// app's Resources/<kind>/<name in lower case>.<ext> beside the app assembly, as aapt names them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Android.Host
{
    public static class ResourceTable
    {
        // kind ("Id", "Layout", ...) -> name -> value, and value -> names
        private static readonly Dictionary<string, Dictionary<string, int>> s_byName = new Dictionary<string, Dictionary<string, int>>();
        private static readonly Dictionary<int, List<string>> s_byValue = new Dictionary<int, List<string>>();

        internal static void Load(Assembly app)
        {
            Type resource = Phone.AppTypes().FirstOrDefault(t => t.Assembly == app && t.Name == "Resource" && t.DeclaringType == null
                && t.GetNestedType("Id") != null);
            if (resource != null)
            {
                foreach (Type kind in resource.GetNestedTypes())
                {
                    Add(kind.Name, kind);
                }
            }
            // Android's own ids (@android:id/...).
            Add("AndroidId", typeof(Android.Resource.Id));
        }

        private static void Add(string kind, Type holder)
        {
            Dictionary<string, int> names;
            if (!s_byName.TryGetValue(kind, out names))
            {
                names = new Dictionary<string, int>();
                s_byName[kind] = names;
            }
            foreach (FieldInfo field in holder.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.FieldType != typeof(int))
                {
                    continue;
                }
                int value = (int)field.GetValue(null);
                names[field.Name] = value;
                List<string> list;
                if (!s_byValue.TryGetValue(value, out list))
                {
                    list = new List<string>();
                    s_byValue[value] = list;
                }
                list.Add(field.Name);
            }
        }

        /// <summary>The value of a named resource: exact spelling first, then any case.</summary>
        internal static int Find(string kind, string name)
        {
            Dictionary<string, int> names;
            if (!s_byName.TryGetValue(kind, out names))
            {
                return 0;
            }
            int value;
            if (names.TryGetValue(name, out value))
            {
                return value;
            }
            foreach (var pair in names)
            {
                if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Value;
                }
            }
            return 0;
        }

        /// <summary>The name the code gives an id (its first spelling), or null.</summary>
        internal static string NameOf(int value)
        {
            List<string> list;
            return s_byValue.TryGetValue(value, out list) ? list[0] : null;
        }

        /// <summary>The value of an id written in a resource file: "@+id/x", "@id/x" or "@android:id/x".</summary>
        internal static int ParseIdReference(string reference)
        {
            if (reference.StartsWith("@android:id/"))
            {
                return Find("AndroidId", reference.Substring("@android:id/".Length));
            }
            string name = reference.Substring(reference.IndexOf('/') + 1);
            int value = Find("Id", name);
            if (value == 0)
            {
                throw new InvalidOperationException("no Resource.Id." + name + " in the app for " + reference);
            }
            return value;
        }

        /// <summary>The file of a resource id in Resources/&lt;folder&gt;, or null.</summary>
        internal static string FileOf(int value, params string[] folders)
        {
            List<string> names;
            if (!s_byValue.TryGetValue(value, out names))
            {
                return null;
            }
            foreach (string folder in folders)
            {
                string dir = Path.Combine(Phone.AppFolder, "Resources", folder);
                if (!Directory.Exists(dir))
                {
                    continue;
                }
                foreach (string name in names)
                {
                    string file = Directory.GetFiles(dir, name.ToLowerInvariant() + ".*").FirstOrDefault();
                    if (file != null)
                    {
                        return file;
                    }
                }
            }
            return null;
        }
    }
}
