/*
 * Parses HTML strings with HtmlAgilityPack and wraps the results in Functional.Maybe, so callers
 * test for a missing node instead of null. ToHtmlDocument feeds the other members: GetBody and
 * AddMissingTags query the parsed tree through SelectNode, and WrapIn builds tag strings by plain
 * concatenation.
 */
using PrivaVia.Utility;
using HtmlAgilityPack;
using static PrivaVia.Functional.ConditionalExecutionExtensions;

namespace PrivaVia.HtmlAgilityPack
{
    public static class HtmlAgilityPackExtensions
    {
        public static HtmlDocument ToHtmlDocument(this string html)
        {
            var htmlDoc = new HtmlDocument();

            htmlDoc.LoadHtml(html);

            return htmlDoc;
        }

        public static Functional.Maybe<string> GetBody(this string html) =>
            ToHtmlDocument(html)
                .SelectNode($"//{HtmlTags.Body}")
                .Unwrap()?.InnerHtml;
        /// <summary>
        /// The XPath is evaluated from the document root, so a path without a leading // only
        /// matches top-level nodes.
        /// </summary>
        public static Functional.Maybe<HtmlNode> SelectNode(this HtmlDocument document, string xpath) =>
            document.DocumentNode.SelectSingleNode(xpath);

        public static string AddMissingTags(this string html) =>
            html.AddMissingTags(html.ToHtmlDocument());

        /// <summary>
        /// With null classes no attribute is written: "hi".WrapIn("div", "a b") gives &lt;div
        /// class="a b"&gt;hi&lt;/div&gt;.
        /// </summary>
        public static string WrapIn(
            this string html,
            string tagName,
            string withClasses = null) =>
            $"<{tagName}{(withClasses.GetClassesAttribute())}>{html}</{tagName}>";

        private static string GetClassesAttribute(this string classes) => classes == null ? string.Empty : $" class=\"{classes}\"";
        private static System.Func<string, string> WrapIn(string tagName) => (html => html.WrapIn(tagName));

        /// <summary>
        /// Body is wrapped before html, so the result nests as html &gt; body; an existing
        /// top-level html/body pair leaves the input untouched.
        /// </summary>
        private static string AddMissingTags(this string html, HtmlDocument htmlDoc) =>
            (htmlDoc.SelectNode(HtmlTags.Html + '/' + HtmlTags.Body).HasValue) ?
                html :
                html
                    .IfThen(htmlDoc.SelectNode(HtmlTags.Body).HasNoValue,
                            WrapIn(HtmlTags.Body))
                    .IfThen(htmlDoc.SelectNode(HtmlTags.Html).HasNoValue,
                            WrapIn(HtmlTags.Html));
    }
}
