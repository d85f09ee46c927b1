/*
 * Where a label sits, Top by default at 0, or Hidden.
 */
namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public enum ELabelPosition
    {
        Top,
        Left,
        Right,
        Bottom,
        Hidden
    }
}
