/*
 * How a lookup is shown: as a textbox, combobox or textlist.
 */
namespace Aldator.Connect.JobLibrary.JobData
{
    public enum ELookupType
    {
        textbox,
        combobox,
        textlist
    }
}
