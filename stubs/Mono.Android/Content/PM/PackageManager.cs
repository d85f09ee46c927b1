// Stand-in for Android: Android.Content.PM.PackageManager, what the phone knows of the installed
// apps: the app itself (its manifest) and one other app that opens any other intent
// (Android.Host.ExternalApps). The phone has a camera and no telephony.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Android.Host;

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureCamera = "android.hardware.camera";
        public const string FeatureTelephony = "android.hardware.telephony";

        internal static readonly PackageManager Instance = new PackageManager();

        private PackageManager()
        {
        }

        public bool HasSystemFeature(string name)
        {
            return name == FeatureCamera;
        }

        /// <summary>
        /// This always gives one empty ResolveInfo, whatever the intent and flags, whereas Android
        /// lists only the activities that match and may list none.
        /// </summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            return new List<ResolveInfo> { new ResolveInfo() };
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Any other package name throws here, even one that Android would report as installed.
            if (packageName != Phone.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            var info = new PackageInfo();
            string manifest = Path.Combine(Phone.AppFolder, "AndroidManifest.xml");
            if (File.Exists(manifest))
            {
                var doc = new XmlDocument();
                doc.Load(manifest);
                const string ns = "http://schemas.android.com/apk/res/android";
                info.VersionName = doc.DocumentElement.GetAttribute("versionName", ns);
                int code;
                int.TryParse(doc.DocumentElement.GetAttribute("versionCode", ns), out code);
                info.VersionCode = code;
                if ((flags & PackageInfoFlags.Permissions) != 0)
                {
                    info.RequestedPermissions = doc.DocumentElement.SelectNodes("uses-permission").Cast<XmlElement>()
                        .Select(e => e.GetAttribute("name", ns)).ToList();
                }
            }
            return info;
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public IList<string> RequestedPermissions { get; set; }

        public string VersionName { get; set; }

        public int VersionCode { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        Permissions = 4096,
        MatchDefaultOnly = 65536,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        Sensor = 4,
        Nosensor = 5,
        ReverseLandscape = 8,
        ReversePortrait = 9,
    }
}
