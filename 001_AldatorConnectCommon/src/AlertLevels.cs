namespace Aldator.Connect.Common
{
    /// <summary>
    /// Level of an alert raised by a coding fault, passed to AlertHandler.SendAlert as its Enum argument.
    /// </summary>
    public enum AlertLevels
    {
        CodeError
    }
}
