/*
 * Enums for a setting's value type and the direction of settings-registry synchronisation.
 */
using System;

namespace Aldator.Connect.Common
{
    public enum ESettingType
    {
        String,
        Integer,
        Boolean,
        Double,
        NotSet
    }

    public enum SettingRegistrySyncDirection
    {
        RegistryToSetting = 0,
        SettingToRegistry = 1
    }
}
