using Aldator.Common;
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.Common.UserProtection.Messages
{
    /// <summary>
    /// Numeric message type codes; STOP_BATTERY_LOW is kept apart from STOP.
    /// </summary>
    public enum EUserProtectionMessageType
    {
        START = 0,
        STOP = 1,
        STOP_BATTERY_LOW = 2,
        MODE = 3,
        OK = 4,
        // The user's "I'm OK" that ends an alert.
        StopAlert = OK
    }
}
