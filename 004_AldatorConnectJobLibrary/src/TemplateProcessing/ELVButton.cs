/*
 * Button kinds; NotSet is 4, so the zero default value is Add.
 */
namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public enum ELVButton
    {
        Add,
        Edit,
        Delete,
        Swap,
        NotSet
    }
}
