/*
 * Groups the Android runtime permission strings by feature and holds a short user-facing rationale
 * for each group. PermissionSet builds its optional and mandatory lists from these groups. The
 * strings must match the manifest entries exactly, because they are compared against them by
 * equality. Every getter builds a new list on each access, so a caller that adds or removes items
 * does not change what later callers receive.
 */
using System.Collections.Generic;

namespace Aldator.Common.Permissions
{
    public static class PermissionConstants
    {
        public static List<string> CameraPermissions
        {
            get
            {
                List<string> retVal = new List<string>();

                retVal.Add("android.permission.CAMERA");

                return retVal;
            }
        }

        public static List<string> MicrophonePermissions
        {
            get
            {
                List<string> retVal = new List<string>();

                retVal.Add("android.permission.RECORD_AUDIO");

                return retVal;
            }
        }


        public static List<string> LocationPermissions
        {
            get
            {
                List<string> retVal = new List<string>();

                // Only fine location is listed, so a coarse-location entry in the manifest is not
                // treated as part of this group by PermissionSet.
                retVal.Add("android.permission.ACCESS_FINE_LOCATION"); 

                return retVal;
            }
        }

        public static List<string> PhonePermissions
        {
            get
            {
                List<string> retVal = new List<string>();

                retVal.Add("android.permission.CALL_PHONE");
                retVal.Add("android.permission.READ_PHONE_STATE");
                retVal.Add("android.permission.READ_CALL_LOG");

                return retVal;
            }
        }

        public static List<string> SmsPermissions
        {
            get
            {
                List<string> retVal = new List<string>();

                retVal.Add("android.permission.READ_SMS");
                retVal.Add("android.permission.WRITE_SMS");

                return retVal;
            }
        }

        public static List<string> StoragePermissions
        {
            get
            {
                List<string> retVal = new List<string>();

                retVal.Add("android.permission.WRITE_EXTERNAL_STORAGE");
                retVal.Add("android.permission.READ_EXTERNAL_STORAGE");

                return retVal;
            }
        }

        /// <summary>
        /// One display sentence per permission group, each starting with the group's name.
        /// </summary>
        public const string CameraRationale = "Camera - to add photo/video attachment and scan barcodes.";
        public const string MicrophoneRationale = "Microphone - to add audio/video attachments.";
        public const string LocationRationale = "Location - to track gps, optimise routes and get directions.";
        public const string PhoneRationale = "Phone - to make and log calls.";
        public const string SMSRationale = "SMS - to send and log texts.";
        public const string StorageRationale = "Storage - to keep essential data on the device.";
    }
}
