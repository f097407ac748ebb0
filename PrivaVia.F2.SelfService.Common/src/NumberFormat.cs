/*
 * Describes how a number is shown: format string, decimal count, whether decimals are fixed and
 * whether thousands are grouped. FromFormatString turns a letter D, N, G or F plus optional digits
 * into these settings.
 */
using System.Text.RegularExpressions;

namespace PrivaVia.F2.SelfService.Common
{
    public class NumberFormat
    {
        public string FormatString { get; set; }
        public int? NumberOfDecimals { get; private set; }
        public bool FixedDecimals { get; private set; }
        public bool ThousandGroupingEnabled { get; private set; }

        /// <summary>
        /// One of the four upper-case letters, then any digits, and nothing else.
        /// </summary>
        private static readonly Regex FormatExpr = new Regex("^([DNGF])([0-9]*)$");

        public NumberFormat(string formatString, int? numDecimals, bool fixedDecimals, bool grouping)
        {
            FormatString = formatString;
            NumberOfDecimals = numDecimals;
            FixedDecimals = fixedDecimals;
            ThousandGroupingEnabled = grouping;
        }

        public static NumberFormat FromFormatString(string s)
        {
            var m = FormatExpr.Match(s);
            if (!m.Success)
                throw new System.ArgumentException("Unrecognized format string '" + s + "'");

            var formatSpec = m.Groups[1].Value;
            // No digits, or digits too large for int, leave decimals null so the letter's default
            // applies.
            int? decimals = int.TryParse(m.Groups[2].Value, out var decimalsParsed) ? decimalsParsed : (int?)null;

            bool fixedDecimals;
            bool useThousandGroups;
            // Defaults: D 0 fixed, N 2 fixed and grouped, G 4 not fixed, F 2 fixed; e.g. N3 gives
            // 3 fixed grouped decimals.
            switch (formatSpec)
            {
                case "D":
                    decimals = decimals ?? 0;
                    fixedDecimals = true;
                    useThousandGroups = false;
                    break;
                case "N":
                    decimals = decimals ?? 2;
                    fixedDecimals = true;
                    useThousandGroups = true;
                    break;
                case "G":
                default:
                    decimals = decimals ?? 4;
                    fixedDecimals = false;
                    useThousandGroups = false;
                    break;
                case "F":
                    decimals = decimals ?? 2;
                    fixedDecimals = true;
                    useThousandGroups = false;
                    break;
            }

            // G keeps the parsed decimal count but swaps the format for 0. followed by 300 #
            // signs, so up to 300 decimals show and trailing zeros drop.
            if (formatSpec == "G")
            {
                const int MaxDecimals = 300;
                return new NumberFormat("0." + new string('#', MaxDecimals), decimals ?? 4, false, false);
            }

            return new NumberFormat(s, decimals, fixedDecimals, useThousandGroups);
        }
    }
}
