using System.Text.RegularExpressions;

namespace PrivaVia.Utility
{
    public static class RegexUtil
    {
        /// <summary>
        /// True when the whole text matches the pattern, where '*' stands for any run of characters
        /// and '?' for one; everything else matches itself, case-sensitively.
        /// </summary>
        public static bool IsWildcardMatch(string pattern, string text)
        {
            if (pattern == null || text == null)
                return false;
            var regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(text, regex, RegexOptions.Singleline);
        }
    }
}
