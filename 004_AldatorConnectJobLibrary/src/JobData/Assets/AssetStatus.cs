/*
 * Lists the states an asset can carry, numbered 0 to 4.
 */
namespace Aldator.Connect.JobLibrary.JobData.Assets
{
    using Aldator.Common;
    using Aldator.Connect.Common;

    public enum AssetStatus
    {
        UnChanged,
        Changed,
        Retired,
        Active,
        REJECTED
    }
}
