/*
 * Grid modes, numbered Normal 0 to Swap 10; Lookup (1) and LookUpGrid (7) are separate values.
 */
namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public enum GridMode
    {
        Normal,
        Lookup,
        All,
        Iterative,
        OnlyChanges,
        MarkChanges,
        FixedRows,
        LookUpGrid,
        CheckOffGrid,
        ListGrid,
        Swap
    }
}
