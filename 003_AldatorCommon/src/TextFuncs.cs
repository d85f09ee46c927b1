using System.Collections.Generic;
using System.Text;

namespace Aldator.Common
{
    /// <summary>
    /// Small string helpers shared by the parts.
    /// </summary>
    public static class TextFuncs
    {
        /// <summary>
        /// Positions of every occurrence of aChar in aText, in order.
        /// </summary>
        public static List<int> GetIndicesOfCharWithinString(string aText, char aChar)
        {
            var lIndices = new List<int>();
            for (int i = 0; i < aText.Length; i++)
            {
                if (aText[i] == aChar)
                {
                    lIndices.Add(i);
                }
            }

            return lIndices;
        }

        /// <summary>
        /// Start positions of every occurrence of aSearch in aText; occurrences do not overlap.
        /// </summary>
        public static List<int> GetIndicesOfStringWithinString(string aText, string aSearch)
        {
            var lIndices = new List<int>();
            if (string.IsNullOrEmpty(aSearch))
            {
                return lIndices;
            }

            int lIndex = aText.IndexOf(aSearch, System.StringComparison.Ordinal);
            while (lIndex >= 0)
            {
                lIndices.Add(lIndex);
                lIndex = aText.IndexOf(aSearch, lIndex + aSearch.Length, System.StringComparison.Ordinal);
            }

            return lIndices;
        }

        /// <summary>
        /// Removes every occurrence of aRemove from aText.
        /// </summary>
        public static void RemoveTextFromString(ref string aText, string aRemove)
        {
            if (aText != null && !string.IsNullOrEmpty(aRemove))
            {
                aText = aText.Replace(aRemove, "");
            }
        }

        /// <summary>
        /// Replaces each character with code aCharCode by aReplacement.
        /// </summary>
        public static string ReplaceCharInString(string aText, int aCharCode, string aReplacement)
        {
            if (aText == null)
            {
                return null;
            }

            return aText.Replace(((char)aCharCode).ToString(), aReplacement);
        }

        /// <summary>
        /// A line break standing alone (a wrapped line) becomes a space; two or more line breaks
        /// in a row (a paragraph break) are kept.
        /// </summary>
        public static void RemoveSingleLineBreaks(ref string aText)
        {
            if (string.IsNullOrEmpty(aText))
            {
                return;
            }

            string lText = aText.Replace("\r\n", "\n").Replace('\r', '\n');
            var lResult = new StringBuilder(lText.Length);
            int i = 0;
            while (i < lText.Length)
            {
                if (lText[i] != '\n')
                {
                    lResult.Append(lText[i]);
                    i++;
                    continue;
                }

                int lRunEnd = i;
                while (lRunEnd < lText.Length && lText[lRunEnd] == '\n')
                {
                    lRunEnd++;
                }

                if (lRunEnd - i == 1)
                {
                    lResult.Append(' ');
                }
                else
                {
                    lResult.Append('\n', lRunEnd - i);
                }

                i = lRunEnd;
            }

            aText = lResult.ToString();
        }

        /// <summary>
        /// The number with its English ordinal suffix: 1st, 2nd, 3rd, 4th, 11th, 12th, 13th, 21st...
        /// </summary>
        public static string AddOrdinal(int aNumber)
        {
            int lLastTwo = aNumber % 100;
            if (lLastTwo >= 11 && lLastTwo <= 13)
            {
                return aNumber + "th";
            }

            switch (aNumber % 10)
            {
                case 1:
                    return aNumber + "st";
                case 2:
                    return aNumber + "nd";
                case 3:
                    return aNumber + "rd";
                default:
                    return aNumber + "th";
            }
        }
    }
}
