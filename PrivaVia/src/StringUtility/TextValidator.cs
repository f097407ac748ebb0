using System;
using System.Linq;

using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.StringUtility
{ 
    public static class TextValidator
    {
        private static readonly LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        /// <summary>
        /// Some invalid characters in the C0 and C1 control sets, plus 0xFFFE, which some XML parsers maps to 0xFFFD.
        /// We remove all of these characters since they are a general risk for bad user input, or database import on unix systems.
        /// </summary>
        public static char[] InvalidCharacters = new char[]
        {
            '\u0001','\u0002','\u0003','\u0004','\u0005','\u0006',
            '\u0007','\u0008','\u000b','\u000c','\u000e','\u000e',
            '\u000f','\u0010','\u0011','\u0012','\u0013','\u0014',
            '\u0015','\u0016','\u0017','\u0018','\u0019','\u001a',
            '\u001b','\u001c','\u001d','\u001e','\u001f','\ufffe'
        };

        /// <summary>
        /// Null counts as valid, whereas IsValidText would throw on null.
        /// </summary>
        public static bool IsValidTextOrNull(string s)
        {
            if (s == null) return true;
            return IsValidText(s);
        }

        public static bool IsValidText(this string s) {
            bool any = (s.IndexOfAny(InvalidCharacters) >= 0);
            return !any;
        }

        public static void ValidateTextAndThrow(this string text) {
            // Null and empty input are accepted without checking.
            if (text.IsNullOrEmpty()) return;
            if (!IsValidText(text)) throw new ValidationException(_("Invalid character(s) in input."));
        }

        public static string RemoveIllegalCharacters(string s)
        {
            if(s != null)
            {
                // Splitting on the invalid characters and joining drops them all in one pass.
                return string.Join("", s.Split(InvalidCharacters));
            }
            return s;
        }

        public static string ReplaceIllegalCharacters(string s, char replacement)
        {
            // Returns the same instance when nothing needs replacing, avoiding a copy per
            // character.
            if (IsValidTextOrNull(s)) return s;
            foreach(char ic in InvalidCharacters) s = s.Replace(ic, replacement);
            return s;
        }
    }
}
