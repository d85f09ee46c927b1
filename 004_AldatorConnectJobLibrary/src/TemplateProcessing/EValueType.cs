/*
 * Value types, numbered INTEGER 0 to Character 18, followed by aliases that compare equal to their
 * targets, so Date == DATE, both 3.
 */
namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public enum EValueType
    {
        INTEGER,
        DECIMAL,
        FLOAT,
        DATE,
        TIME,
        BOOLEAN,
        STRING,
        HYPERLINK,
        CheckBox,
        DateInput,
        TimeInput,
        CharacterText,
        NumericText,
        DecimalText,
        NotesText,
        /// <summary>
        /// Double, Numeric and LONG are separate values, 15, 16 and 17, not aliases of DECIMAL or
        /// INTEGER.
        /// </summary>
        Double,
        Numeric,
        LONG,
        Character,
        // Other spellings of the values above.
        Date = DATE,
        Time = TIME,
        Float = FLOAT,
        Integer = INTEGER,
        String = STRING,
        hyperlink = HYPERLINK
    }
}
