/*
 * Three states of the app's place on the device's Doze whitelist.
 */
using Aldator.Common;

namespace Aldator.Connect.Common
{
    public enum DozeWhitelistStatus
    {
        onwhitelist=0,
        notonwhitelist =1,
        notapplicable=2
    }
}
