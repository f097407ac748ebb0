/*
 * Rewrites a part's markup so that each dollar field split across runs collapses into plain text.
 * DollarFieldIterator finds the spans, and CleanUpString keeps only the contents of their text or
 * instruction-text elements.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;

namespace PrivaVia.OpenXml.Merge
{
    class DollarFieldNormalizer
    {
        public void NormalizeDollarFields(OpenXmlPart documentPart)
        {
            documentPart.ModifyPart(Normalize);
            // Reloading makes the in-memory tree reflect the rewritten markup rather than the tree
            // loaded before ModifyPart ran.
            documentPart.RootElement.Reload();
        }

        static Regex textTagRegex = new Regex(@"<w:t[^>]*>(?<text>.*?)</w:t>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static Regex instrTextTagRegex = new Regex(@"<w:instrText[^>]*>(?<text>.*?)</w:instrText>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        string Normalize(string input)
        {
            return DollarFieldIterator.IterateMatchingDollarSigns(input, CleanUpString);
        }

        string CleanUpString(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return s;

            var sb = new StringBuilder();

            MatchCollection matches;

            // Handle simple instruction fields
            if (s.Contains("<w:instrText"))
            {
                // Wrapping the span turns its leading and trailing fragments into whole elements:
                // "$Na</w:t></w:r><w:r><w:t>me$" yields "$Na" and "me$", joined as "$Name$".
                matches = instrTextTagRegex.Matches("<w:instrText>" + s + "</w:instrText>");
            }
            else
            {
                matches = textTagRegex.Matches("<w:t>" + s + "</w:t>");
            }

            foreach (Match m in matches)
            {
                sb.Append(m.Groups["text"]);
            }

            return sb.ToString();
        }
    }
}
