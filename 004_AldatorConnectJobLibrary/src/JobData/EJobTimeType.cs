/*
 * Kinds of job time, with NotSet as the zero default value.
 */
namespace Aldator.Connect.JobLibrary.JobData
{
    public enum EJobTimeType
    {
        NotSet,
        fulltravel,
        fullonsite,
        actualtravel,
        actualonsite
    }
}
