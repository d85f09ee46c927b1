/*
 * Four lookup kinds, 0 to 3; each SearchBy name is an alias with the same value.
 */
namespace Aldator.Connect.JobLibrary.JobData
{
    public enum CustomerLookUpType
    {
        name,
        postcode,
        id,
        address,
        SearchByName_Organisation = name,
        SearchByPostCode = postcode,
        SearchByCustomerID = id,
        SearchByFirstLineOfAddress = address
    }
}
