using Aldator.Connect.Common.UserMessages;

namespace Aldator.Connect.Common
{
    /// <summary>
    /// Each level is one less as a number, e.g. Lev4 is 3.
    /// </summary>
    public enum AlertLevel
    {
        Lev1 = 0,
        Lev2 = 1,
        Lev3 = 2,
        Lev4 = 3,
        Lev5 = 4
    }
}
