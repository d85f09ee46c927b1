/*
 * Operation kinds; notSet is zero, so it is the default value.
 */
namespace Aldator.Connect.JobLibrary.JobData
{
    public enum EOperation
    {
        notSet,
        add,
        edit,
        delete
    }
}
