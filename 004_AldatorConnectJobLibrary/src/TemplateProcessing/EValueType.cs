namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    /// <summary>
    /// INTEGER is 0 and is the default; HYPERLINK is 7.
    /// </summary>
    public enum EValueType
    {
        INTEGER,
        DECIMAL,
        FLOAT,
        DATE,
        TIME,
        BOOLEAN,
        STRING,
        HYPERLINK
    }
}
