/*
 * Converts text to lower, upper or proper case by the ELetterCase value, returning it unchanged
 * for any other value; proper case comes from the inherited PropCase.
 */
using System;
using Aldator.Common;


namespace Aldator.Connect.Common
{
    public class BaseFormatUtils : BaseFormats
    {
        public static string GetLetterCaseFormat(string aText, ELetterCase aCase)
        {
            switch (aCase)
            {
                case ELetterCase.LowerCase:
                    return aText.ToLower();
                case ELetterCase.UpperCase:
                    return aText.ToUpper();
                case ELetterCase.ProperCase:
                    return PropCase(aText);
                default:
                    return aText;
            }
        }
    }
}
