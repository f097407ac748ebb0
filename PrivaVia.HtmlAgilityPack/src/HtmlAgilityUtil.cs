/*
 * Decides whether a string is markup or plain text by parsing it and checking node types, and
 * wraps content in a fixed html/head/body/div skeleton that carries an inline style.
 */
using System;
using System.Linq;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using HtmlAgilityPack;

namespace PrivaVia.HtmlAgilityPack
{
    public class HtmlAgilityUtil
    {
        public static string AddHtmlTagsToTextIfMissing(string text)
        {
            return AddHtmlTagsToTextIfMissing(text, String.Empty);
        }

        public static string AddHtmlTagsToTextIfMissing(string text, string style)
        {
            // Plain text goes through HtmlUtil.ConvertTextToHtml, while anything judged to be
            // markup is inserted unchanged; the style string is concatenated without escaping.
            var html = !(ContainsHtml(text))
                ? HtmlUtil.ConvertTextToHtml(text)
                : text;

            return "<html><head></head><body><div style=\"" + style + "\">" + html + "</div></body></html>";
        }

        public static bool ContainsHtml(string text)
        {
            if (text.IsNullOrWhiteSpace())
                return false;

            var doc = new HtmlDocument();
            
            doc.LoadHtml(text);

            // Any non-text node, a comment included, makes the text count as HTML.
            return !HtmlIsJustText(doc.DocumentNode);
        }

        private static bool HtmlIsJustText(HtmlNode rootNode)
        {
            return rootNode.Descendants().All(n => n.NodeType == HtmlNodeType.Text);
        }

	    public static bool HtmlContainsViewableText(string html)
	    {
		    if (html.IsNullOrWhiteSpace()) return false;

		    var doc = new HtmlDocument();

		    doc.LoadHtml(html);

		    // True as soon as any text node exists, even one that holds only whitespace.
		    return NodeContainsTextElements(doc.DocumentNode);
	    }

		private static bool NodeContainsTextElements(HtmlNode rootNode)
		{
			return rootNode.Descendants().Any(n => n.NodeType == HtmlNodeType.Text);
		}
	}

}
