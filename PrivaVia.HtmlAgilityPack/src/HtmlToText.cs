/*
 * Flattens an HTML string to plain text by walking the HtmlAgilityPack tree depth first and
 * writing to a TextWriter. ConvertHtml parses the input and collects the output, while ConvertTo
 * and ConvertContentTo call each other, so text comes out in document order. Comments and text
 * inside script or style elements are dropped, and entities are decoded.
 */
using System.IO;
using HtmlAgilityPack;

namespace PrivaVia.HtmlAgilityPack
{
    public class HtmlToText
    {
        public static string ConvertHtml(string html)
        {
            var doc = new HtmlDocument();
            
            doc.LoadHtml(html);

            var sw = new StringWriter();

            ConvertTo(doc.DocumentNode, sw);

            sw.Flush();

            var str = sw.ToString();

            return str;
        }

        public static void ConvertTo(HtmlNode node, TextWriter outText)
        {
            switch(node.NodeType)
            {
                case HtmlNodeType.Comment:
                break;
                case HtmlNodeType.Document:
                ConvertContentTo(node, outText);
                break;
                case HtmlNodeType.Text:
                // Only the direct parent is checked, so only text directly inside script or style
                // is skipped, and the name comparison is case-sensitive.
                string parentName = node.ParentNode.Name;

                if ((parentName == "script") || (parentName == "style"))
                    return;

                string html = ((HtmlTextNode)node).Text;

                if (HtmlNode.IsOverlappedClosingElement(html)) return;
             
                if (html.Trim().Length > 0)
                {
                    // Strips at most one line break from each end, so CRLF, Hi, LF becomes just
                    // Hi, while inner or repeated breaks are kept.
                    if (html.StartsWith("\r\n")) html = html.Substring(2, html.Length - 2);
                        else if (html.StartsWith("\n")) html = html.Substring(1, html.Length - 1);
                            if (html.EndsWith("\r\n")) html = html.Substring(0, html.Length - 2);
                                else if (html.EndsWith("\n")) html = html.Substring(0, html.Length - 1);

                    outText.Write(HtmlEntity.DeEntitize(html));
                }
                break;
                case HtmlNodeType.Element:

                // A p element writes a blank line, and br or tr writes a single CRLF, before the
                // element's children; other elements add nothing of their own.
                switch (node.Name)
                {
                    case "p":
                        outText.Write("\r\n\r\n");
                        break;
                    case "br":
                        outText.Write("\r\n");
                        break;
                    case "tr":
                        outText.Write("\r\n");
                        break;
                }

                if (node.HasChildNodes)
                {
                    ConvertContentTo(node, outText);
                }
                break;
            }
        }
        
        private static void ConvertContentTo(HtmlNode node, TextWriter outText)
        {
            foreach(HtmlNode subnode in node.ChildNodes)
            {
                ConvertTo(subnode, outText);
            }
        }
    }

}
