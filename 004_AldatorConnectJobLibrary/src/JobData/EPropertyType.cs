/*
 * Property types: notset, which is the zero default, or customer.
 */
namespace Aldator.Connect.JobLibrary.JobData
{
    public enum EPropertyType
    {
        notset,
        customer
    }
}
