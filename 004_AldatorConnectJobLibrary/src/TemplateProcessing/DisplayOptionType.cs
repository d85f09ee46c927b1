/*
 * Display options, numbered Historical 0 to None 11; no two names share a value.
 */
namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public enum DisplayOptionType
    {
        Historical,
        Added,
        Removed,
        Current,
        Normal,
        Delete,
        Swappable,
        DisplayTextInvisible,
        DisplayTextYellow,
        Reqd,
        ShowNonMandatory,
        None
    }
}
