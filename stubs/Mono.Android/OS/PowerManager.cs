// Stand-in for Android: Android.OS.PowerManager, Vibrator, Build, SystemClock, Environment and
// StatFs: the phone is an Android 9 (API 28) handset on its charger, never idle.
using System;
using System.IO;

namespace Android.OS
{
    /// <summary>
    /// Gives fixed device answers: the device is never in idle mode, and the battery exemption list
    /// is a text file of package names in the data folder. Vibrating only prints a line, and Build
    /// reports fixed values.
    /// </summary>
    public class PowerManager : Java.Lang.Object
    {
        public const string ActionDeviceIdleModeChanged = "android.os.action.DEVICE_IDLE_MODE_CHANGED";

        internal PowerManager()
        {
        }

        public bool IsDeviceIdleMode
        {
            get { return false; }
        }

        public bool IsIgnoringBatteryOptimizations(string packageName)
        {
            return File.Exists(WhitelistFile) && Array.IndexOf(File.ReadAllLines(WhitelistFile), packageName) >= 0;
        }

        /// <summary>The packages the user let run unrestricted by battery optimisation (Android keeps them in /data/system).</summary>
        private static string WhitelistFile
        {
            get { return Android.Host.Phone.DataFolder + "/system/deviceidle_whitelist"; }
        }

        /// <summary>The user answered Allow to the system's request to ignore battery optimisations.</summary>
        internal static void AllowUnrestricted(string packageName)
        {
            File.AppendAllText(WhitelistFile, packageName + "\n");
        }

        /// <summary>
        /// The level and flags are ignored; the lock only counts acquires and releases and has no
        /// effect outside this object.
        /// </summary>
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
        {
            return new WakeLock(tag);
        }

        public sealed class WakeLock : Java.Lang.Object
        {
            private readonly string m_tag;
            private int m_held;

            internal WakeLock(string tag)
            {
                m_tag = tag;
            }

            public void Acquire()
            {
                m_held++;
            }

            /// <summary>Releasing a lock not held throws, as on Android.</summary>
            public void Release()
            {
                if (m_held == 0)
                {
                    throw new Java.Lang.RuntimeException("WakeLock under-locked " + m_tag);
                }
                m_held--;
            }
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1,
        Full = 26,
        AcquireCausesWakeup = 0x10000000,
        OnAfterRelease = 0x20000000,
    }

    public class Vibrator : Java.Lang.Object
    {
        internal Vibrator()
        {
        }

        public void Vibrate(long milliseconds)
        {
            Android.Host.Phone.Say("phone: vibrates");
        }

        public void Vibrate(long[] pattern, int repeat)
        {
            Android.Host.Phone.Say("phone: vibrates");
        }
    }

    public static class Build
    {
        public static string Manufacturer
        {
            get { return "StandIn"; }
        }

        public static string Model
        {
            get { return "Device"; }
        }

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt
            {
                get { return BuildVersionCodes.P; }
            }

            public static string Release
            {
                get { return "9"; }
            }
        }
    }

    public enum BuildVersionCodes
    {
        Froyo = 8,
        Gingerbread = 9,
        Honeycomb = 11,
        Lollipop = 21,
        M = 23,
        N = 24,
        P = 28,
    }

    public static class SystemClock
    {
        /// <summary>Milliseconds since the phone started.</summary>
        public static long ElapsedRealtime()
        {
            return Looper.Now;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory
        {
            get { return new Java.IO.File(Android.Host.Phone.ExternalStorage); }
        }

        public static Java.IO.File DataDirectory
        {
            get { return new Java.IO.File(Android.Host.Phone.DataFolder + "/data"); }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(Android.Host.Phone.ExternalStorage + "/" + type);
        }
    }

    /// <summary>The space of the file system holding a path (the machine's disk).</summary>
    public class StatFs : Java.Lang.Object
    {
        /// <summary>
        /// The block size is fixed at 4096 bytes, not the file system's own. A path on no known
        /// drive gives zero counts, where Android throws.
        /// </summary>
        private const int Block = 4096;
        private readonly DriveInfo m_drive;

        public StatFs(string path)
        {
            string full = Path.GetFullPath(path);
            DriveInfo best = null;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                string root = drive.RootDirectory.FullName;
                if (full.StartsWith(root) && (best == null || root.Length > best.RootDirectory.FullName.Length))
                {
                    best = drive;
                }
            }
            m_drive = best;
        }

        public long BlockSizeLong
        {
            get { return Block; }
        }

        public int BlockSize
        {
            get { return Block; }
        }

        public long BlockCountLong
        {
            get { return m_drive == null ? 0 : m_drive.TotalSize / Block; }
        }

        public int BlockCount
        {
            get { return (int)Math.Min(int.MaxValue, BlockCountLong); }
        }

        public long AvailableBlocksLong
        {
            get { return m_drive == null ? 0 : m_drive.AvailableFreeSpace / Block; }
        }

        public int AvailableBlocks
        {
            get { return (int)Math.Min(int.MaxValue, AvailableBlocksLong); }
        }
    }

    public enum BatteryPlugged
    {
        Ac = 1,
        Usb = 2,
    }
}
