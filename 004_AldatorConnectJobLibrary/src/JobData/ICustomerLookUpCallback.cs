/*
 * Callback that is handed the CustomerLookUp results when a lookup finishes.
 */
namespace Aldator.Connect.JobLibrary.JobData
{
    public interface ICustomerLookUpCallback
    {
        void LookUpFinished(CustomerLookUp results);
    }
}
