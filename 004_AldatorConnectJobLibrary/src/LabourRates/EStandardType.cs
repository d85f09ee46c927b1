/*
 * Standard labour rate kinds: Work, Travel, Other or Description, numbered 0 to 3.
 */
namespace Aldator.Connect.JobLibrary.LabourRates
{
    public enum EStandardType
    {
        Work,
        Travel,
        Other,
        Description
    }
}
