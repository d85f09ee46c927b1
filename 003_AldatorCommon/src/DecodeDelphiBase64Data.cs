/*
 * Decodes text written in a base64 variant whose alphabet runs digits, upper-case, lower-case,
 * then '+' and '/', and returns the bytes, or null on any failure. DecodeString64 feeds each
 * character's 6-bit index into an accumulator. Whenever 8 or more bits are pending, it takes off
 * the top byte with DelphiShr and keeps the remainder modulo a power of two built with DelphiShl.
 * Each byte becomes two upper-case hex digits through the table from GetHexLookupTable, and
 * ConvertHexStringToBytes parses the joined hex text back into bytes. The two shift helpers do
 * logical shifts bit by bit on a 32-entry BitArray.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Aldator.Common
{
    public static class DecodeDelphiBase64Data
    {
        private const String Codes64 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz+/";

        /// <summary>
        /// Worked example: input "10" starts with '1' at index 1, giving Value=1 and ii=6. Then '0'
        /// at index 0 gives Value=64 and ii=12, so ii drops to 4, C = 64 &gt;&gt; 4 = 4 and Value =
        /// 64 % 16 = 0. "04" is appended, yielding the single byte 4. Null input throws inside the
        /// try, is logged, and null is returned; empty input returns an empty array.
        /// </summary>
        public static byte[] DecodeString64(String input)
        {
            byte[] outBytes = null;
            try
            {
                Dictionary<int, String> hexTable = GetHexLookupTable();

                int ii = 0;
                int C;
                int Value = 0;

                StringBuilder outStringBuilder = new StringBuilder();

                for (var Index = 0; Index < input.Length; Index++)
                {
                    C = Codes64.IndexOf(input[Index]);

                    // Characters not in Codes64, such as '=' padding or line breaks, give -1 and
                    // are skipped without touching the accumulator; fewer than 8 bits left over at
                    // the end are discarded.
                    if (C >= 0)
                    {
                        Value = Value * 64 + C;
                        ii += 6;
                        if (ii >= 8)
                        {
                            ii -= 8;
                            C = DelphiShr(Value, ii);
                            // Keeps only the low ii bits still pending, so Value stays below 2^ii;
                            // the following % 256 keeps C within the 256 table keys.
                            Value = Value % (DelphiShl(1, ii));
                            C = C % 256;
                            outStringBuilder.Append(hexTable[C]);
                        }
                    }
                }
                outBytes = ConvertHexStringToBytes(outStringBuilder.ToString());
            }
            catch (Exception e)
            {
                Log.WriteLog("A problem occurred decoding a base64 string: [" + e.Message + "]", ELogType.DATA);
            }
            return outBytes;
        }

        private static byte[] ConvertHexStringToBytes(String hexString)
        {
            // Each pair of characters becomes one byte; a trailing odd character would be ignored
            // because Length / 2 rounds down.
            byte[] retVal = new byte[hexString.Length / 2];
            for (int i = 0; i < retVal.Length; i++)
            {
                String twoCharHex = hexString.Substring(i * 2, 2);
                retVal[i] = byte.Parse(twoCharHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture.NumberFormat);
            }
            return retVal;
        }

        internal static int DelphiShr(int value, int offset)
        {
            // A BitArray built from an int holds 32 bits with index 0 as the least significant, so
            // copying bit i+offset into bit i and clearing the top offset bits is a logical right
            // shift; offset is reduced modulo 32.
            BitArray VeryOddBitSet = new BitArray(new int[] { value });
            offset = offset % VeryOddBitSet.Count;                        
            
            for (int i = 0; i < VeryOddBitSet.Count; i++)
            {
                VeryOddBitSet[i] = (i < VeryOddBitSet.Count - offset) ? VeryOddBitSet[i + offset] : false;
            }
 
            int[] intOutput = new int[1];
            VeryOddBitSet.CopyTo(intOutput, 0);
            return intOutput[0];
        }

        internal static int DelphiShl(int value, int offset)
        {
            BitArray VeryOddBitSet = new BitArray(new int[] { value });
            offset = offset % VeryOddBitSet.Count;
            
            // Walks from the top bit down so each source bit i-offset is read before it is
            // overwritten, and the low offset bits are cleared; DelphiShl(1, 4) gives 16.
            for (int i = VeryOddBitSet.Count - 1; i >= 0; i--)
            {
                VeryOddBitSet[i] = (i >= offset) ? VeryOddBitSet[i - offset] : false;
            }
            int[] intOutput = new int[1];
            VeryOddBitSet.CopyTo(intOutput, 0);
            return intOutput[0];
        }

        private static Dictionary<int, String> GetHexLookupTable()
        {
            Dictionary<int, String> hexLookup = new Dictionary<int, String>();
            byte i = 0, j;
            // The loop stops on an explicit check at 255 because incrementing a byte past 255
            // wraps to 0, so a plain byte loop would never end; the table holds 256 entries, 0 ->
            // "00" through 255 -> "FF".
            while (true)
            {
                byte high = (byte)(i / 16); j = (byte)(i % 16);
                String hex = HexToString(high) + HexToString(j);
                hexLookup.Add(i, hex);
                if (i == 255)
                {
                    break;
                }
                i++;
            }
            return hexLookup;
        }

        private static String HexToString(byte hex)
        {
            // GetHexLookupTable only passes values 0 to 15, so the default branch is not reached
            // while building the table.
            if (hex < 10) { return hex.ToString(); }
            switch (hex)
            {
                case 10:
                    return "A";
                case 11:
                    return "B";
                case 12:
                    return "C";
                case 13:
                    return "D";
                case 14:
                    return "E";
                case 15:
                    return "F";
                default:
                    throw new Exception("Invalid hex look up value: " + hex);
            }
        }
    }


}
