// A small replacement for StringTokenFormatter, written from the project's calls.
using System;
using System.Reflection;

namespace StringTokenFormatter
{
    public static class StringTokenFormatterExtensions
    {
        /// <summary>Fills the tokens of <paramref name="format"/> from the public properties of <paramref name="tokenValues"/>.</summary>
        public static string FormatToken(this string format, object tokenValues, RegexTokenParser parser)
        {
            if (format == null)
                return null;
            return parser.Format(format, name =>
            {
                var property = tokenValues?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                return property != null && property.GetIndexParameters().Length == 0
                    ? Tuple.Create(true, property.GetValue(tokenValues))
                    : Tuple.Create(false, (object)null);
            });
        }
    }
}
