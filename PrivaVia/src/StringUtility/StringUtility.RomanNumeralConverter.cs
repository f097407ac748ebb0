/*
 * Converts integers from 0 to 4999 to Roman numerals in upper or lower case by looking up each
 * decimal digit in the table row for its place.
 */
using System.Text;

namespace PrivaVia.StringUtility
{
    public static class RomanNumeralConverter
    {
        /// <summary>
        /// The thousands row stops at four, matching the 4999 limit.
        /// </summary>
        private static readonly string[][] romanNumeralsUpper = new string[][]{
            new string[] {"", "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX"}, // ones
            new string[] {"", "X", "XX", "XXX", "XL", "L", "LX", "LXX", "LXXX", "XC"}, // tens
            new string[] {"", "C", "CC", "CCC", "CD", "D", "DC", "DCC", "DCCC", "CM"}, // hundreds
            new string[] {"", "M", "MM", "MMM", "MMMM"} // thousands
        };

        private static readonly string[][] romanNumeralsLower = new string[][]{
            new string[] {"", "i", "ii", "iii", "iv", "v", "vi", "vii", "viii", "ix"}, // ones
            new string[] {"", "x", "xx", "xxx", "xl", "l", "lx", "lxx", "lxxx", "xc"}, // tens
            new string[] {"", "c", "cc", "ccc", "cd", "d", "dc", "dcc", "dccc", "cm"}, // hundreds
            new string[] {"", "m", "mm", "mmm", "mmmm"} // thousands
        };

        public static bool TryConvertToRoman(int value, bool isUpper, out string s)
        {
            // Out-of-range values return false with a null result; 0 passes and gives an empty
            // string.
            if (value > 4999 || value < 0) {
                s = null;
                return false;
            }

            string[][] numerals = isUpper ? romanNumeralsUpper : romanNumeralsLower;
            string valStr = value.ToString();
            int len = valStr.Length;

            StringBuilder sb = new StringBuilder();
            for (int i = len; i > 0; --i) {
                // Row i-1 is the place of the digit read from the left. For 1994 this takes M, CM,
                // XC and IV, giving "MCMXCIV".
                sb.Append(numerals[i - 1][valStr[len - i] - '0']);
            }
            s = sb.ToString();
            return true;
        }
    }
}
