/*
 * Task kinds: SOR at 0 and SERVICE at 1, so SOR is the default.
 */
namespace Aldator.Connect.JobLibrary
{
    public enum TaskType
    {
        SOR,
        SERVICE,

    }
}
