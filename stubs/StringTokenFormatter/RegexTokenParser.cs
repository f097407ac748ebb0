// A small replacement for StringTokenFormatter, written from the project's calls.
using System;
using System.Text.RegularExpressions;

namespace StringTokenFormatter
{
    /// <summary>Finds the tokens of a format string by the markers it is given.</summary>
    public class RegexTokenParser
    {
        private readonly ITokenMarkers _markers;
        private readonly Regex _regex;

        public RegexTokenParser(ITokenMarkers markers)
        {
            _markers = markers;
            _regex = new Regex(
                "(?<escaped>" + Regex.Escape(markers.StartTokenEscaped) + ")|"
                + Regex.Escape(markers.StartToken) + "(?<token>.*?)" + Regex.Escape(markers.EndToken),
                RegexOptions.Singleline);
        }

        /// <summary>
        /// Replaces each token whose name <paramref name="tryGetValue"/> knows by its value (null
        /// gives empty text) and each escaped start marker by the plain one; unknown tokens stay.
        /// </summary>
        internal string Format(string format, Func<string, Tuple<bool, object>> tryGetValue)
        {
            return _regex.Replace(format, match =>
            {
                if (match.Groups["escaped"].Success)
                    return _markers.StartToken;
                var value = tryGetValue(match.Groups["token"].Value.Trim());
                return value.Item1 ? Convert.ToString(value.Item2) ?? string.Empty : match.Value;
            });
        }
    }
}
