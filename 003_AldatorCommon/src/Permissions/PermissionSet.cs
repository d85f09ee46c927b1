/*
 * Sorts permissions into excluded, optional and mandatory lists for PermissionManager. Camera and
 * microphone are always optional and storage is always mandatory. Location is mandatory only when
 * gpsEnabled is true and optional otherwise. The excluded list starts empty.
 */
using System.Collections.Generic;

namespace Aldator.Common.Permissions
{
    public class PermissionSet
    {
        public List<string> ExcludedPermissions { get; set; }

        public List<string> OptionalPermissions { get; set; }

        public List<string> MandatoryPermissions { get; set; }

        public PermissionSet(bool gpsEnabled)
        {
            ExcludedPermissions = new List<string>();

            OptionalPermissions = new List<string>();
            OptionalPermissions.AddRange(PermissionConstants.CameraPermissions);
            OptionalPermissions.AddRange(PermissionConstants.MicrophonePermissions);

            MandatoryPermissions = new List<string>();

            if (gpsEnabled)
                MandatoryPermissions.AddRange(PermissionConstants.LocationPermissions);
            else
                OptionalPermissions.AddRange(PermissionConstants.LocationPermissions);

            MandatoryPermissions.AddRange(PermissionConstants.StoragePermissions);

            
        }
    }
}
