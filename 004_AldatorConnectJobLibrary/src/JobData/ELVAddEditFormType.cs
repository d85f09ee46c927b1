/*
 * Kinds of add or edit form, numbered Task 0 to TaskPlugin 3.
 */
namespace Aldator.Connect.JobLibrary.JobData
{
    public enum ELVAddEditFormType
    {
        Task,
        Template,
        Form,
        TaskPlugin,
    }
}
