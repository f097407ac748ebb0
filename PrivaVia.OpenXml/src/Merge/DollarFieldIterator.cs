/*
 * Copies a string while pairing each '$' with the next '$', handing each span between them, both
 * dollar signs included, to a caller-supplied replacer and keeping everything else as it is. A
 * span is rejected if it crosses a paragraph end, tab, break, field character or graphic element.
 * In that case its opening '$' is emitted as plain text and the closing '$' is retried as the
 * opening of the next span.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace PrivaVia.OpenXml.Merge
{
    class DollarFieldIterator
    {
        /// <summary>
        /// A match of any of these tags inside a candidate span rejects the span; see
        /// ThisIsAValidMatch.
        /// </summary>
        static Regex endParagraph = new Regex(@"</w:p\s*?>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        static Regex tabElement = new Regex(@"<w:tab[^>]*?>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        static Regex breakElement = new Regex(@"<w:br[^>]*?>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        static Regex fieldCharElement = new Regex(@"<w:fldChar[^>]*?>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        static Regex graphicElement = new Regex(@"<a:graphic[^>]*?>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static string IterateMatchingDollarSigns(string input, Func<string, string> replacer)
        {
            var builder = new StringBuilder();

            int start = 0;

            while (start < input.Length)
            {
                var nextDollarSign1 = input.IndexOf('$', start);
                // No more dollar signs occur
                if (nextDollarSign1 == -1)
                {
                    builder.Append(input.Substring(start));
                    break;
                }
                else
                {
                    builder.Append(input.Substring(start, nextDollarSign1 - start));
                }

                var nextDollarSign2 = input.IndexOf('$', nextDollarSign1 + 1);

                // Second dollar sign not found. Copy the rest of the string and finish.
                if (nextDollarSign2 == -1)
                {
                    builder.Append(input.Substring(nextDollarSign1));
                    break;
                }

                // The candidate includes both delimiters: for "a$X$b", nextDollarSign1 is 1,
                // nextDollarSign2 is 3 and the span is "$X$".
                var match = input.Substring(nextDollarSign1, nextDollarSign2 - nextDollarSign1 + 1);

                if (ThisIsAValidMatch(match))
                {
                    var replacement = replacer(match);
                    builder.Append(replacement);

                    start = nextDollarSign2 + 1;
                }
                else
                {
                    // For a rejected span, copy the first '$' and the text up to, but not
                    // including, the second, then restart at the second so it can open a new pair.
                    // For "$a</w:p>$b$", "$a</w:p>" is copied and "$b$" is then offered to the
                    // replacer.
                    builder.Append(input.Substring(nextDollarSign1, nextDollarSign2 - nextDollarSign1));

                    start = nextDollarSign2;
                }
            }

            return builder.ToString();
        }

        static bool ThisIsAValidMatch(string s)
        {
            return !endParagraph.IsMatch(s)
                    && !tabElement.IsMatch(s)
                    && !breakElement.IsMatch(s)
                    && !graphicElement.IsMatch(s)
                    && !fieldCharElement.IsMatch(s)
                ;
        }
    }
}
