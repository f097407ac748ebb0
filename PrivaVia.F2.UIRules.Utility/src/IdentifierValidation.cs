/*
 * Checks that a name has identifier form: an ASCII letter or underscore followed by any number of
 * ASCII letters, digits or underscores, within a length limit.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace PrivaVia.F2.UIRules.Utility
{
    public static class IdentifierValidation
    {
        public const int MaxIdentifierLength = 255;

        /// <summary>
        /// The pattern is assembled and compiled once, on first use, as ^[a-zA-Z_][a-zA-Z0-9_]*$.
        /// </summary>
        private static readonly Lazy<Regex> _identifierNameRegex = new Lazy<Regex>(() =>
        {
            var alphaChars = new [] { "a-z", "A-Z" };
            var numericChars = new [] { "0-9" };
            var symbols = new[] { "_" };

            var idStart = "[" + String.Join("", alphaChars.Concat(symbols)) + "]";
            var followingChars = "[" + String.Join("", alphaChars.Concat(numericChars).Concat(symbols)) + "]";

            var pattern = "^" + idStart + followingChars + "*$";

            return new Regex(pattern);
        });

        public static Regex IdentifierNameRegex => _identifierNameRegex.Value;

        public static bool IdentifierIsValid(string identifier, int maxLength = MaxIdentifierLength)
        {
            // Null and empty fail first. "_a1" passes, "1a" fails the first character class, and a
            // 256-character name fails the default limit.
            return !String.IsNullOrEmpty(identifier) && identifier.Length <= maxLength && IdentifierNameRegex.IsMatch(identifier);
        }
    }
}
