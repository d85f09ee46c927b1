/*
 * Seven locations an element can be in, with None as one of them.
 */
namespace JobSheetBuilder
{
    public enum ElementLocation
    {
        Header,
        Main,
        Footer,
        Control,
        None,
        FWControl,
        NewStyleTable
    }
}
