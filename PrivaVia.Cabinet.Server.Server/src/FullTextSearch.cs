using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Turns typed search text into a SQL Server full-text (CONTAINS) condition: each word becomes
    /// a quoted term, all terms must match, and with wildcards each term matches as a prefix, e.g.
    /// "ann lee" gives "\"ann*\" AND \"lee*\"". Characters that are not part of words and the
    /// operator words AND, OR, NOT and NEAR are left out, so a result given again comes back
    /// unchanged; text with no word left gives null.
    /// </summary>
    public static class FullTextSearch
    {
        private static readonly Regex NonTermCharacters = new Regex(@"[^\p{L}\p{N}@._\-]");
        private static readonly string[] OperatorWords = { "AND", "OR", "NOT", "NEAR" };

        public static string FixSearchStringForFullTextQuery(string expression, bool hasWildCards)
        {
            if (string.IsNullOrWhiteSpace(expression))
                return null;

            var terms = expression.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(word => NonTermCharacters.Replace(word, "").Trim('.', '-'))
                .Where(term => term.Length > 0 && !OperatorWords.Contains(term, StringComparer.OrdinalIgnoreCase))
                .Select(term => "\"" + term + (hasWildCards ? "*" : "") + "\"")
                .ToList();

            return terms.Count == 0 ? null : string.Join(" AND ", terms);
        }
    }
}
