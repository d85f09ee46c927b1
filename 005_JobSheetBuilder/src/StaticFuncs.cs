using System;
using System.Globalization;

namespace JobSheetBuilder
{
    /// <summary>
    /// Class StaticFuncs.
    /// </summary>
    public static class StaticFuncs
    {
        /// <summary>
        /// To the boolean.
        /// </summary>
        /// <param name="aBooleanValue">a boolean value.</param>
        /// <returns>The parsed boolean value.</returns>
        public static bool ToBoolean(string aBooleanValue)
        {
            return ToBoolean(aBooleanValue, false);
        }

        /// <summary>
        /// To the boolean.
        /// </summary>
        /// <param name="aBooleanValue">a boolean value.</param>
        /// <param name="aDefaultValue">a default value.</param>
        /// <returns>The parsed boolean value.</returns>
        public static bool ToBoolean(string aBooleanValue, bool aDefaultValue)
        {
            bool wasSuccessful;
            return ToBoolean(aBooleanValue, aDefaultValue, out wasSuccessful);
        }

        /// <summary>
        /// To the boolean.
        /// </summary>
        /// <param name="aBooleanValue">a boolean value.</param>
        /// <param name="aDefaultValue">a default value.</param>
        /// <param name="wasSuccessful">if set to <c>true</c> [was successful].</param>
        /// <returns>The parsed boolean value.</returns>
        public static bool ToBoolean(string aBooleanValue, bool aDefaultValue, out bool wasSuccessful)
        {
            wasSuccessful = true;

            // A null input returns aDefaultValue and sets wasSuccessful to false, so a caller can
            // tell null apart from an explicit "no".
            if (aBooleanValue == null) { wasSuccessful = false; return aDefaultValue; }

            // Matching ignores case, so "Y", "Yes" and "TRUE" all count as true; surrounding
            // spaces are not trimmed, so " y" falls to the default.
            switch (aBooleanValue.ToLower())
            {
                case "y":
                case "yes":
                case "true":
                case "1":
                    return true;
                case "n":
                case "no":
                case "false":
                case "0":
                    return false;
                default:
                    // Unrecognised text reports failure; an empty string also lands
                    // here and returns aDefaultValue.
                    wasSuccessful = false;
                    return aDefaultValue;
            }
        }

        /// <summary>
        /// To the int.
        /// </summary>
        /// <param name="aText">a text.</param>
        /// <returns>System.Int32.</returns>
        public static int ToInt(string aText)
        {
            return ToInt(aText, 0);
        }

        /// <summary>
        /// To the int.
        /// </summary>
        /// <param name="aText">a text.</param>
        /// <param name="aDefault">a default.</param>
        /// <returns>System.Int32.</returns>
        public static int ToInt(string aText, int aDefault)
        {
            // The no-op handler means that failures from this overload are silently replaced by
            // aDefault.
            return ToInt(aText, aDefault, ex => { return; });
        }

        /// <summary>
        /// To the int.
        /// </summary>
        /// <param name="aText">a text.</param>
        /// <param name="aDefault">a default.</param>
        /// <param name="aOnError">a on error.</param>
        /// <returns>System.Int32.</returns>
        public static int ToInt(string aText, int aDefault, Action<Exception> aOnError)
        {
            try
            {
                // Parsing uses the invariant culture, so the result does not depend on device
                // settings; values such as "1,000" or "12.5" fail and give the default.
                return Int32.Parse(aText, CultureInfo.InvariantCulture);
            }
            catch (ArgumentNullException ex) { aOnError(ex); return aDefault; }
            catch (FormatException ex) { aOnError(ex); return aDefault; }
            catch (OverflowException ex) { aOnError(ex); return aDefault; }
            catch (ArgumentException ex) { aOnError(ex); return aDefault; }
        }
    }
}
