/*
 * Defines a battery reading and the plug-status enum it records.
 */
using System;

namespace Aldator.Common.DataStorage
{
    public enum BatteryPlugStatus
    {
        AC, USB, Undefined,
        enumBatteryLevelNotNecessaryFound
    }

    /// <summary>
    /// A mutable value type: a default instance has Level 0, TimeTaken equal to DateTime.MinValue
    /// and PlugStatus AC, because AC is the enum's zero value.
    /// </summary>
    public struct BatteryLevelData
    {
        public int Level;
        public DateTime TimeTaken;
        public BatteryPlugStatus PlugStatus;
    }
}
