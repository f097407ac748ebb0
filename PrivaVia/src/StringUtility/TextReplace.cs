/*
 * Rewrites a template by passing the first capture group of each regex match to a callback and
 * splicing in its result, while copying the text between matches unchanged.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PrivaVia.StringUtility
{
    public class TextReplace
    {
        public delegate string ReplaceFuncDelegate(string s);

        private Regex _r = null;

        public TextReplace()
        {
            // Matches <% name %> or <%= name %> and captures a run of non-whitespace. For example,
            // "Hi <%= x %>!" calls f("x") and keeps "Hi " and "!" around its result.
            _r = new Regex(@"<%=?\s*([^\s]+?)\s*%>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        /// <summary>
        /// The supplied pattern must define group 1, whose text is passed to the callback.
        /// </summary>
        public TextReplace(Regex r)
        {
            _r = r;
        }

        public string ReplaceTemplateString(string s, ReplaceFuncDelegate f)
        {
            int previousEndIndex = 0;

            StringBuilder builder = new StringBuilder();
            MatchCollection matches = _r.Matches(s);

            foreach (Match m in matches)
            {
                builder.Append(s.Substring(previousEndIndex, m.Index - previousEndIndex));

                // Matches come in order and do not overlap, so previousEndIndex only grows.
                previousEndIndex = m.Index + m.Length;

                builder.Append(f(m.Groups[1].ToString()));
            }

            builder.Append(s.Substring(previousEndIndex));

            return builder.ToString();
        }
    }
}
