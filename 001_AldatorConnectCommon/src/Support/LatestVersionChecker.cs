/*
 * Stores the newest version number reported by the server and compares it with the running product
 * version to decide whether to offer an update. ShowUpdatePrompt relies on a value saved earlier
 * under the same sysdir key.
 */
using System;
using System.Xml;
using static Aldator.Connect.Common.TSetupBase;
using Aldator.Common;

namespace Aldator.Connect.Common.Support
{
    public static class LatestVersionChecker
    {
        private const string LATEST_VERSION_SYSDIR_KEY = "connectmobile.latestversion";

        public static void SaveLatestVersion(XmlElement xMLData)
        {
            // Nothing is saved unless the system database is set up. A missing or empty
            // latestversion node leaves the old saved value in place.
            if (Database.SystemDatabase.IsSetup)
            {
                XmlNode node = XMLFuncs.FindNode("latestversion", xMLData);
                if (node != null && node.InnerText != null && node.InnerText != "")
                {
                    SysDirManager.SaveSysdirValue(LATEST_VERSION_SYSDIR_KEY, node.InnerText);
                }
            }
        }

        private static Version GetLatestSavedVersion()
        {
            Version latestSavedVersion = null;
            string latestVersionVal = SysDirManager.GetSysDirValue(LATEST_VERSION_SYSDIR_KEY, "");
            if (latestVersionVal != "")
            {
                // The saved text must parse as a dotted version string such as 2.4.1. An empty
                // saved value yields null instead.
                latestSavedVersion = new Version(latestVersionVal);
            }
            return latestSavedVersion;
        }

        public static bool ShowUpdatePrompt()
        {
            Version currentVersion = GeneralInfo.ProductVersion;
            return (GetLatestSavedVersion() > currentVersion);
        }

    }
}
