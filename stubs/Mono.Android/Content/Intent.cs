// Stand-in for Android: Android.Content.Intent, which names the activity, service or broadcast to
// start and carries its extras.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string ActionScreenOn = "android.intent.action.SCREEN_ON";
        public const string ActionScreenOff = "android.intent.action.SCREEN_OFF";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        private Bundle m_extras;
        private readonly List<string> m_categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// packageContext is ignored here, whereas Android takes the component's package name from
        /// it.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            SetClass(packageContext, type);
        }

        /// <summary>A copy, as the receiving side gets one on Android.</summary>
        internal Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Type = other.Type;
            Flags = other.Flags;
            Component = other.Component;
            m_categories.AddRange(other.m_categories);
            if (other.m_extras != null)
            {
                m_extras = new Bundle(other.m_extras);
            }
        }

        /// <summary>The class of the app's activity, service or receiver this intent names.</summary>
        internal Type Component { get; private set; }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        internal string Type { get; private set; }

        public ActivityFlags Flags { get; set; }

        public Bundle Extras
        {
            get { return m_extras == null ? null : new Bundle(m_extras); }
        }

        private Bundle ExtrasForWrite
        {
            get { return m_extras ?? (m_extras = new Bundle()); }
        }

        public Intent SetClass(Context packageContext, Type type)
        {
            Component = type;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        /// <summary>Only the launcher's intent that starts the app carries the launcher category.</summary>
        internal Intent AddCategory(string category)
        {
            m_categories.Add(category);
            return this;
        }

        public bool HasCategory(string category)
        {
            return m_categories.Contains(category);
        }

        public Intent PutExtras(Bundle extras)
        {
            foreach (var pair in extras.Values)
            {
                ExtrasForWrite.Values[pair.Key] = pair.Value;
            }
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            ExtrasForWrite.Values[name] = value;
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            ExtrasForWrite.Values[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            ExtrasForWrite.Values[name] = value;
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            ExtrasForWrite.Values[name] = value;
            return this;
        }

        public bool HasExtra(string name)
        {
            return m_extras != null && m_extras.Values.ContainsKey(name);
        }

        public string GetStringExtra(string name)
        {
            return m_extras == null ? null : m_extras.Get<string>(name, null);
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return m_extras == null ? defaultValue : m_extras.Get(name, defaultValue);
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return m_extras == null ? defaultValue : m_extras.Get(name, defaultValue);
        }

        public float GetFloatExtra(string name, float defaultValue)
        {
            return m_extras == null ? defaultValue : m_extras.Get(name, defaultValue);
        }

        /// <summary>The app's own activity the intent names, else the other app that answers it (as QueryIntentActivities finds one).</summary>
        public ComponentName ResolveActivity(Android.Content.PM.PackageManager pm)
        {
            // This never gives null: an intent with no component resolves to package android with
            // the action as its class name, whereas Android returns null when no activity handles
            // the intent.
            return Component == null ? new ComponentName("android", Action ?? "") : new ComponentName(Android.Host.Phone.PackageName, Component.FullName);
        }

        internal IParcelable GetParcelableExtra(string name)
        {
            return m_extras == null ? null : m_extras.Get<IParcelable>(name, null);
        }

        /// <summary>
        /// Flags and categories are left out, though Android's Intent.toString shows them as flg=
        /// and cat=.
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (Component != null) parts.Add("cmp=" + Component.FullName);
            if (m_extras != null) parts.Add("extras=" + m_extras);
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        GrantPrefixUriPermission = 0x80,
        ResetTaskIfNeeded = 0x200000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; private set; }

        public string ClassName { get; private set; }

        public override string ToString()
        {
            return "ComponentInfo{" + PackageName + "/" + ClassName + "}";
        }
    }
}
