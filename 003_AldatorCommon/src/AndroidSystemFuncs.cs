/*
 * Collects small Android helpers: running work on an activity's UI thread only while the activity
 * is still usable, reading the device manufacturer, model and OS release, and measuring internal
 * and external storage in megabytes. IsActivityDisposed is the shared guard that ActivitySupport
 * consults before posting work. The storage figures come back wrapped in
 * AndroidStorageSpaceDetails, which derives percentages and display strings from them.
 */
using System;
using Android;
using Android.App;
using Android.Content;

namespace Aldator.Common
{
    public static class ActivitySupport
    {
        /// <summary>
        /// Work for a null or disposed activity is dropped without raising anything.
        /// </summary>
        public static void RunOnActivityThread(Activity activity, Action action)
        {
            if (!AndroidSystemFuncs.IsActivityDisposed(activity))
            {
                activity.RunOnUiThread(action);
            }
        }

    }

    public static class AndroidSystemFuncs
    {
        public const string ANDROID_CAMERA_FEATURE_STRING = global::Android.Content.PM.PackageManager.FeatureCamera;

        private const long KILOBYTE = 1024;

        /// <summary>
        /// Probes the activity by posting a do-nothing delegate to its UI thread; an
        /// ObjectDisposedException from that call marks it as disposed, and a null activity also
        /// counts as disposed. Other exceptions are not caught here.
        /// </summary>
        public static bool IsActivityDisposed(Activity activity)
        {
            bool retVal = false;
            try
            {
                if (activity == null)
                {
                    retVal = true;
                }
                else
                {
                    activity.RunOnUiThread(delegate
                    {
                        int x = 1;
                        int y = 2;
                        x = x + y;
                    });
                }
            }
            catch (ObjectDisposedException)
            {
                retVal = true;
            }
            return retVal;
        }

        public static string GetPhoneManufacturerAndModel()
        {
            // The result is the manufacturer, a slash, then the model.
            return (Android.OS.Build.Manufacturer + "/" + Android.OS.Build.Model);
        }

        public static string GetAndroidOSVersion()
        {
            return (Android.OS.Build.VERSION.Release);
        }

        /// <summary>
        /// Returns free and total sizes in whole megabytes for the data partition and the external
        /// storage directory. It returns null, after logging, if creating either StatFs or reading
        /// its counts throws.
        /// </summary>
        public static AndroidStorageSpaceDetails GetStorageSpace()
        {
            AndroidStorageSpaceDetails retVal = null;

            try
            {
                Android.OS.StatFs internalStat = new Android.OS.StatFs(Android.OS.Environment.DataDirectory.AbsolutePath);
                Android.OS.StatFs externalStat = new Android.OS.StatFs(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath);

                long internalTotal;
                long internalFree;

                long externalTotal;
                long externalFree;

                // Add this check for older versions of Android to avoid using the int64 method on an older device.
                // The version SDK number 18 is for JELLY_BEAN_MR2.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 18)
                {
                    // Dividing by 1048576 (1024 × 1024) converts bytes to megabytes with
                    // truncation; for example 1,000,000 blocks of 4096 bytes is 4,096,000,000
                    // bytes, giving 3906 MB.
                    internalTotal = internalStat.BlockCountLong * internalStat.BlockSizeLong / 1048576;
                    internalFree = internalStat.AvailableBlocksLong * internalStat.BlockSizeLong / 1048576;

                    externalTotal = externalStat.BlockCountLong * externalStat.BlockSizeLong / 1048576;
                    externalFree = externalStat.AvailableBlocksLong * externalStat.BlockSizeLong / 1048576;
                }
                else
                {
                    // The int properties are widened to long before multiplying, because 1,000,000
                    // × 4096 would overflow a 32-bit int.
                    internalTotal = (long)internalStat.BlockCount * (long)internalStat.BlockSize / 1048576;
                    internalFree = (long)internalStat.AvailableBlocks * (long)internalStat.BlockSize / 1048576;

                    externalTotal = (long)externalStat.BlockCount * (long)externalStat.BlockSize / 1048576;
                    externalFree = (long)externalStat.AvailableBlocks * (long)externalStat.BlockSize / 1048576;
                }

                retVal = new AndroidStorageSpaceDetails(internalFree, internalTotal, externalFree, externalTotal);
            }
            catch (Exception ex)
            {
                Log.WriteLog("An error occurred getting the storage details: " + ex.Message, ELogType.DATA);
            }

            return retVal;
        }
    }

    /// <summary>
    /// Storage figures in megabytes; the setters are private and only the constructor assigns them.
    /// </summary>
    public class AndroidStorageSpaceDetails
    {
        private long m_internalFree;
        private long m_internalTotal;
        private long m_externalFree;
        private long m_externalTotal;

        public long InternalFree
        {
            get { return m_internalFree; }
            private set { m_internalFree = value; }
        }
        public long InternalTotal
        {
            get { return m_internalTotal; }
            private set { m_internalTotal = value; }
        }
        public long ExternalFree
        {
            get { return m_externalFree; }
            private set { m_externalFree = value; }
        }
        public long ExternalTotal
        {
            get { return m_externalTotal; }
            private set { m_externalTotal = value; }
        }
        public float InternalFreePercentage
        {
            // Float division, so 512 free of 2048 gives 25.0; a total of zero yields NaN or
            // infinity rather than an exception.
            get { return ((float)InternalFree / (float)InternalTotal) * 100.0F; }
        }
        public float ExternalFreePercentage
        {
            get { return ((float)ExternalFree / (float)ExternalTotal) * 100.0F; }
        }

        public AndroidStorageSpaceDetails(long internalFree, long internalTotal, long externalFree, long externalTotal)
        {
            InternalFree = internalFree;
            InternalTotal = internalTotal;
            ExternalFree = externalFree;
            ExternalTotal = externalTotal;
        }

        public string GetInternalStorageString()
        {
            // Produces text such as "512 MB free of 2048 (25.0%)"; the "00.0" format pads
            // single-digit values, so 5 percent prints as "05.0".
            return (InternalFree.ToString() + " MB free of " + InternalTotal.ToString() + " (" + InternalFreePercentage.ToString("00.0") + "%)");
        }

        public string GetExternalStorageString()
        {
            return (ExternalFree.ToString() + " MB free of " + ExternalTotal.ToString() + " (" + ExternalFreePercentage.ToString("00.0") + "%)");
        }

    }
}
